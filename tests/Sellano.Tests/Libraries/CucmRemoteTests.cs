/*
 * Tests CucmRemote's file-list SOAP call against a local TestHttpServer. Envelope, FileList and
 * Fault are format strings: the handler places either a response body or a fault into the
 * envelope. The tests then check the request path, the SOAPAction header and the RPC arguments,
 * and how each fault text maps to an empty result or to an exception.
 */
using System;
using System.Linq;
using System.Xml.XPath;
using Sellano.Common;
using Sellano.CucmRemoteManagement;
using Xunit;

namespace Sellano.Tests.Libraries
{
    /// <summary>
    /// CucmRemote against a SOAP (RPC/encoded) listener on 127.0.0.1.
    /// </summary>
    public class CucmRemoteTests
    {
        /// <summary>
        /// Format string: placeholder 0 receives the Body content, either a response element or a
        /// formatted Fault.
        /// </summary>
        private const string Envelope =
            "<?xml version=\"1.0\" encoding=\"UTF-8\"?><soapenv:Envelope xmlns:soapenv=\"http://schemas.xmlsoap.org/soap/envelope/\" " +
            "xmlns:xsd=\"http://www.w3.org/2001/XMLSchema\" xmlns:xsi=\"http://www.w3.org/2001/XMLSchema-instance\"><soapenv:Body>{0}</soapenv:Body></soapenv:Envelope>";

        /// <summary>
        /// An RPC/encoded response listing two file names; the client must return them in this
        /// order.
        /// </summary>
        private const string FileList =
            "<ns1:get_file_listResponse soapenv:encodingStyle=\"http://schemas.xmlsoap.org/soap/encoding/\" xmlns:ns1=\"http://schemas.cisco.com/ast/soap/\">" +
            "<get_file_listReturn xsi:type=\"ns1:ArrayOfFileName\"><FileName xsi:type=\"xsd:string\">cdr_Cluster_01_202401020304_1</FileName>" +
            "<FileName xsi:type=\"xsd:string\">cmr_Cluster_01_202401020304_1</FileName></get_file_listReturn></ns1:get_file_listResponse>";

        /// <summary>
        /// Format string: placeholder 0 receives the faultstring text chosen by the theory data.
        /// </summary>
        private const string Fault =
            "<soapenv:Fault><faultcode>soapenv:Server</faultcode><faultstring>{0}</faultstring></soapenv:Fault>";

        [Fact]
        public void GetFileList_SendsRangeAndReturnsFileNames()
        {
            using (var server = new TestHttpServer(r => new TestHttpServer.Response { Body = string.Format(Envelope, FileList) }))
            {
                var remote = new CucmRemote(server.Url + "/", "cdr", "pw");
                // The end of the range is the start plus one hour, so the two stamps sent below
                // differ only in their hour digits.
                var start = new DateTime(2024, 1, 2, 3, 4, 0, DateTimeKind.Utc);

                var files = remote.GetFileList(start, start.AddHours(1), true).ToList();

                Assert.Equal(new[] { "cdr_Cluster_01_202401020304_1", "cmr_Cluster_01_202401020304_1" }, files);
                var request = server.Requests.Single();
                Assert.Equal("/CDRonDemandService/services/CDRonDemand?wsdl", request.Path);
                Assert.Contains("get_file_list", request.Headers["SOAPAction"]);
                var call = XPathUtil.Load(request.Body).SelectSingleNode("//*[local-name()='get_file_list']");
                // Times are sent as twelve-digit stamps running from year down to minute, with no
                // separators. The boolean argument is sent as the text true.
                Assert.Equal("202401020304", call.GetString("in0"));
                Assert.Equal("202401020404", call.GetString("in1"));
                Assert.Equal("true", call.GetString("in2"));
            }
        }

        [Theory]
        [InlineData("No file found within the specified time range", null)]
        [InlineData("Exceeded allowed rate for CDR on demand", typeof(CucmOveruseException))]
        public void GetFileList_Fault_MapsToResultOrException(string faultString, Type expected)
        {
            // Each fault is answered with HTTP status 500 along with the SOAP fault body.
            using (var server = new TestHttpServer(r => new TestHttpServer.Response { Status = 500, Body = string.Format(Envelope, string.Format(Fault, faultString)) }))
            {
                var remote = new CucmRemote(server.Url, "cdr", "pw");
                var now = DateTime.UtcNow;

                // A null expected type means the fault must be treated as no files found, giving
                // an empty list. Otherwise the call must throw that exception type.
                if (expected == null)
                    Assert.Empty(remote.GetFileList(now.AddHours(-1), now, false));
                else
                    Assert.Throws(expected, () => remote.GetFileList(now.AddHours(-1), now, false));
            }
        }
    }
}
