using System;
using System.IO;
using System.IO.Compression;
using System.Text;
using System.Xml;

namespace Sellano.Common
{
    /// <summary>
    /// Writes an XML document straight into a gzip buffer (the format of ZipUtil). The constructor
    /// opens the root element; callers write through XmlWriter or Append whole elements; Close
    /// ends the document and returns the compressed bytes. Dispose after Close is allowed.
    /// </summary>
    public class ZipDocumentWriter : IDisposable
    {
        private readonly MemoryStream _buffer = new MemoryStream();
        private readonly GZipStream _zip;
        private byte[] _bytes;

        public ZipDocumentWriter(string rootElementName)
        {
            _zip = new GZipStream(_buffer, CompressionMode.Compress, true);
            XmlWriter = XmlWriter.Create(_zip, new XmlWriterSettings { Encoding = new UTF8Encoding(false) });
            XmlWriter.WriteStartDocument();
            XmlWriter.WriteStartElement(rootElementName);
        }

        /// <summary>
        /// The writer positioned inside the root element (or inside what the caller opened).
        /// </summary>
        public XmlWriter XmlWriter { get; }

        /// <summary>
        /// Writes the element with its attributes and content at the current position.
        /// </summary>
        public void Append(XmlElement element)
        {
            element.WriteTo(XmlWriter);
        }

        /// <summary>
        /// Closes the elements still open and the document, and returns the gzip bytes; a second
        /// call returns the same bytes.
        /// </summary>
        public byte[] Close()
        {
            if (_bytes == null)
            {
                XmlWriter.WriteEndDocument();
                XmlWriter.Close();
                _zip.Close();
                _bytes = _buffer.ToArray();
            }
            return _bytes;
        }

        public void Dispose()
        {
            XmlWriter.Dispose();
            _zip.Dispose();
            _buffer.Dispose();
        }
    }
}
