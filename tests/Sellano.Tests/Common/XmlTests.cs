/*
 * Covers the XML helpers: stripping namespaces so unprefixed XPaths select, writing a gzip
 * document with ZipDocumentWriter and reading it back through ZipUtil and XPathUtil, one-line
 * XmlSerializer round trips, saving a DataSet whose column holds an application type, and removing
 * characters XML forbids.
 */
using System;
using System.Data;
using System.IO;
using System.Text;
using System.Xml;
using Sellano.Common;
using Xunit;

namespace Sellano.Tests.Common
{
    public class XmlTests
    {
        /// <summary>
        /// The response mixes prefixed elements, a default namespace on one element and a prefixed
        /// attribute, so namespace removal is checked on each form.
        /// </summary>
        private const string SoapResponse =
            "<soapenv:Envelope xmlns:soapenv=\"http://schemas.xmlsoap.org/soap/envelope/\" xmlns:xsi=\"http://www.w3.org/2001/XMLSchema-instance\">" +
            "<soapenv:Body><ns:getUserResponse xmlns:ns=\"http://www.cisco.com/AXL/API/10.5\"><return>" +
            "<user uuid=\"{42}\" xsi:type=\"ns:XUser\"><userid>jdoe</userid><mail xmlns=\"urn:other\">j@example.org</mail></user>" +
            "</return></ns:getUserResponse></soapenv:Body></soapenv:Envelope>";

        /// <summary>
        /// XmlSerializer needs a public type with public members, and the DataSet test stores
        /// instances of it in a column.
        /// </summary>
        public class Record
        {
            public string Name;
            public string Body;
        }

        [Fact]
        public void LoadAndRemoveNamespace_LetsUnprefixedXPathsSelect()
        {
            var doc = XmlStringUtil.LoadAndRemoveNamespace(SoapResponse);
            var nav = doc.CreateNavigator();

            Assert.Equal("jdoe", nav.GetString("/Envelope/Body/getUserResponse/return/user/userid"));
            // The XPath without a leading slash still matches because it is evaluated from the
            // document's root navigator.
            Assert.Equal("j@example.org", nav.GetString("Envelope/Body/getUserResponse/return/user/mail"));
            Assert.Equal("{42}", nav.GetString("//user/@uuid"));
            // No xmlns declaration is left, including the default one on mail.
            Assert.DoesNotContain("xmlns", doc.DocumentElement.OuterXml);
        }

        [Fact]
        public void ZipDocumentWriter_CloseGivesGzipThatZipUtilUnzips()
        {
            // The name given becomes the root element, which is why the XPaths below start at
            // /Users.
            var writer = new ZipDocumentWriter("Users");
            writer.XmlWriter.WriteStartElement("Table");
            writer.XmlWriter.WriteAttributeString("name", "users");
            // Append copies a node from another document into the stream being written.
            writer.Append(XmlStringUtil.LoadAndRemoveNamespace(SoapResponse).DocumentElement);
            writer.XmlWriter.WriteEndElement();
            // The non-ASCII text checks that the unzipped bytes decode as UTF-8.
            writer.XmlWriter.WriteElementString("Note", "Zürich");

            byte[] zipped = writer.Close();
            writer.Dispose();

            var xml = Encoding.UTF8.GetString(ZipUtil.UnZip(zipped));
            var nav = XPathUtil.Load(xml);
            Assert.Equal("users", nav.GetString("/Users/Table/@name"));
            Assert.Equal("jdoe", nav.GetString("/Users/Table/Envelope/Body/getUserResponse/return/user/userid"));
            Assert.Equal("Zürich", nav.GetString("/Users/Note"));
        }

        [Fact]
        public void XmlSerializerUtil_SerializesOnOneLineAndRoundTrips()
        {
            // The values hold line breaks; a one-line result means they are escaped, and the round
            // trip must restore "\r\n" exactly, though XML parsing normally turns it into "\n".
            var record = new Record { Name = "a\r\nb", Body = "<x>\n  <y/>\n</x>" };

            var line = XmlSerializerUtil.Serialize(record);
            var back = XmlSerializerUtil.Deserialize<Record>(line);

            Assert.DoesNotContain("\n", line);
            Assert.DoesNotContain("\r", line);
            Assert.Equal(record.Name, back.Name);
            Assert.Equal(record.Body, back.Body);
        }

        [Fact]
        public void DataSetSerializer_RoundTripsRowsWithApplicationTypes()
        {
            // The Record column makes DataSetSerializer persist an application type, and the
            // DBNull row checks that a missing File comes back as null rather than empty.
            var table = new DataTable("DocIndex");
            table.Columns.Add(new DataColumn("Doc", typeof(Record)));
            table.Columns.Add(new DataColumn("File", typeof(string)));
            table.Rows.Add(new Record { Name = "first", Body = "1" }, "/buffer/1.gz");
            table.Rows.Add(new Record { Name = "second" }, DBNull.Value);
            var store = new DataSet("Store");
            store.Tables.Add(table);
            var path = Path.GetTempFileName();
            try
            {
                DataSetSerializer.Save(store, path);
                var loaded = DataSetSerializer.Load(path).Tables["DocIndex"];

                Assert.Equal(2, loaded.Rows.Count);
                Assert.Equal("first", ((Record)loaded.Rows[0][0]).Name);
                Assert.Equal("1", ((Record)loaded.Rows[0][0]).Body);
                Assert.Equal("/buffer/1.gz", (string)loaded.Rows[0][1]);
                Assert.Equal("second", ((Record)loaded.Rows[1]["Doc"]).Name);
                Assert.True(loaded.Rows[1].IsNull("File"));
            }
            finally
            {
                File.Delete(path);
            }
        }

        /// <summary>
        /// CleanupXml also drops the leading BOM and space, while CleanCharacter keeps them; both
        /// remove U+0001, U+0000 and U+FFFE and keep the surrogate pair.
        /// </summary>
        [Theory]
        [InlineData("\uFEFF <a>x\u0001y</a>", "<a>xy</a>", "\uFEFF <a>xy</a>")]
        [InlineData("ok\u0000 \U0001F600\uFFFE.", "ok \U0001F600.", "ok \U0001F600.")]
        public void CleanupXmlAndCleanCharacter_DropWhatXmlForbids(string input, string cleanedXml, string cleanedText)
        {
            Assert.Equal(cleanedXml, XmlStringUtil.CleanupXml(input));
            Assert.Equal(cleanedText, XmlStringUtil.CleanCharacter(input));
        }
    }
}
