/*
 * Tests the EmbeddedFtpServer singleton on port 21. An upload with the server's password raises
 * OnUpload with the file name and bytes. A wrong password gets NotLoggedIn without the event.
 * Start throws IOException while another listener holds the port and works once the port is free.
 */
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using Sellano.Common.Net;
using Xunit;

namespace Sellano.Tests.Common
{
    // Not in parallel with the CUCM CDR tests, which upload to the same server (tests/Sellano.Tests/Devices/CucmTests.cs).
    [Collection("Backend")]
    public class EmbeddedFtpServerTests
    {
        private static FtpStatusCode Upload(string fileName, string password, byte[] data)
        {
            var request = (FtpWebRequest)WebRequest.Create("ftp://127.0.0.1/" + fileName);
            request.Method = WebRequestMethods.Ftp.UploadFile;
            request.Credentials = new NetworkCredential(EmbeddedFtpServer.Instance.Username, password);
            try
            {
                using (var stream = request.GetRequestStream())
                    stream.Write(data, 0, data.Length);
                using (var response = (FtpWebResponse)request.GetResponse())
                    return response.StatusCode;
            }
            catch (WebException ex) when (ex.Response is FtpWebResponse response)
            {
                return response.StatusCode;
            }
        }

        [Fact]
        public void UploadRaisesOnUploadWithNameAndContent()
        {
            var server = EmbeddedFtpServer.Instance;
            server.Start();
            // A second Start on a server that is already running is accepted without an error.
            server.Start();
            string name = null;
            byte[] content = null;
            FtpUploadHandler handler = (endPoint, fileName, stream) => { name = fileName; content = stream.ToArray(); };
            server.OnUpload += handler;
            try
            {
                var data = Encoding.UTF8.GetBytes("cdrRecordType,globalCallID\n1,42\n");
                // ClosingData is the reply sent after a completed transfer.
                Assert.Equal(FtpStatusCode.ClosingData, Upload("cdr_StandAloneCluster_01.txt", server.Password, data));
                Assert.Equal("cdr_StandAloneCluster_01.txt", name);
                Assert.Equal(data, content);
            }
            finally
            {
                // The singleton outlives this test and other tests upload to it, so the handler is
                // removed in every case.
                server.OnUpload -= handler;
            }
        }

        [Fact]
        public void WrongPasswordIsRefused()
        {
            EmbeddedFtpServer.Instance.Start();
            bool raised = false;
            FtpUploadHandler handler = (endPoint, fileName, stream) => raised = true;
            EmbeddedFtpServer.Instance.OnUpload += handler;
            try
            {
                Assert.Equal(FtpStatusCode.NotLoggedIn, Upload("x.txt", "wrong", new byte[] { 1 }));
                Assert.False(raised);
            }
            finally
            {
                EmbeddedFtpServer.Instance.OnUpload -= handler;
            }
        }

        [Fact]
        public void StartFailsWhilePort21IsTakenAndListensOnceItIsFree()
        {
            var server = EmbeddedFtpServer.Instance;
            // The server is stopped so that the TcpListener can take port 21.
            server.Stop();
            var other = new TcpListener(IPAddress.Any, 21);
            other.Start();
            try
            {
                Assert.Throws<IOException>(() => server.Start());
                // After the failed Start, Stop still runs, and the server can be started again
                // afterwards.
                server.Stop();
            }
            finally
            {
                other.Stop();
            }
            // Once the other listener is gone, Start binds the port and an upload succeeds. This
            // leaves the server running for the other tests.
            server.Start();
            Assert.Equal(FtpStatusCode.ClosingData, Upload("x.txt", server.Password, new byte[] { 1 }));
        }
    }
}
