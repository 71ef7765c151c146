using System.IO;
using System.IO.Compression;
using System.Text;

namespace Sellano.Common
{
    /// <summary>
    /// Gzip compression of document bodies. ZipDocumentWriter writes the same format.
    /// </summary>
    public static class ZipUtil
    {
        /// <summary>
        /// The gzip form of everything the input stream holds from its position on.
        /// </summary>
        public static byte[] Zip(Stream input)
        {
            using (var output = new MemoryStream())
            {
                using (var gzip = new GZipStream(output, CompressionMode.Compress, true))
                {
                    input.CopyTo(gzip);
                }
                return output.ToArray();
            }
        }

        /// <summary>
        /// Writes the gzip form of the UTF-8 text to the output stream, which stays open.
        /// </summary>
        public static void Zip(string text, Stream output)
        {
            byte[] bytes = Encoding.UTF8.GetBytes(text ?? string.Empty);
            using (var gzip = new GZipStream(output, CompressionMode.Compress, true))
            {
                gzip.Write(bytes, 0, bytes.Length);
            }
        }

        /// <summary>
        /// Writes the unpacked content of the gzip input stream to the output stream.
        /// </summary>
        public static void UnZip(Stream input, Stream output)
        {
            using (var gzip = new GZipStream(input, CompressionMode.Decompress, true))
            {
                gzip.CopyTo(output);
            }
        }

        public static byte[] UnZip(byte[] data)
        {
            using (var input = new MemoryStream(data))
            using (var output = new MemoryStream())
            {
                UnZip(input, output);
                return output.ToArray();
            }
        }
    }
}
