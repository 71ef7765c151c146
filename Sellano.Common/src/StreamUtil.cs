using System.IO;

namespace Sellano.Common
{
    /// <summary>
    /// Stream and file helpers.
    /// </summary>
    public static class StreamUtil
    {
        /// <summary>
        /// The whole content of the file.
        /// </summary>
        public static byte[] LoadFile(string path)
        {
            return File.ReadAllBytes(path);
        }
    }
}
