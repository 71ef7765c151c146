/*
 * Collects CUCM call detail record files by asking CUCM to push each file over FTP and then
 * uploading its text as a document named after the system. With the embedded FTP server, a pushed
 * file arrives through the server's upload event. With an external server, the file is read from a
 * configured local directory and deleted after upload. GetFiles and OnCucmUpload share
 * ExpectedFilename and UploadFailed: GetFiles sets both before each fetch and checks the flag
 * after it. FileNames must be filled before GetFiles runs, or it returns false.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Linq;
using System.Text;
using Sellano.CucmRemoteManagement;
using Sellano.Common;
using Sellano.Common.Net;
using Sellano.vAnalytics.Utils;
using Sellano.vAnalytics.VAS;

namespace Sellano.vAnalytics.Collector
{
    public abstract class CucmCdrDataCollector : HttpUrlDataCollector
    {
        private static readonly NLog.Logger Logger = NLog.LogManager.GetCurrentClassLogger();

        protected CucmRemote CucmRemote;

        protected string FtpHost;
        protected string FtpUser;
        protected string FtpPass;
        protected string FtpPath;
        protected bool FtpSecure;
        protected IDictionary<string, string> Metadata;
        protected bool CompletedLastPoll;
        protected List<string> FileNames;

        /// <summary>
        /// Name of the file currently being fetched; OnCucmUpload ignores uploads under any other
        /// name.
        /// </summary>
        protected string ExpectedFilename;
        protected bool UseEmbeddedFtp;
        /// <summary>
        /// Local directory where files pushed to the external FTP server can be read; it is
        /// required in external mode.
        /// </summary>
        protected string ExtFtpFilePath;
        /// <summary>
        /// Written from the upload event handler and read by GetFiles after each fetch, hence
        /// volatile.
        /// </summary>
        private volatile bool UploadFailed;

        protected CucmCdrDataCollector(ViSystem system) : base(system)
        {
            InitCucmCdrCollector(system);
        }

        private void InitCucmCdrCollector(ViSystem system)
        {
            try
            {
                CucmRemote = new CucmRemote(Url, system.username, system.password);
                Metadata = new Dictionary<string, string>();
                CompletedLastPoll = true;
                ICollectorHelper helper = this.Helper;
                // Embedded mode is the default: only the exact string "true" selects an external
                // server, so "TRUE" or "yes" still use the embedded one.
                UseEmbeddedFtp = "true" != helper.GetConfigValue("van.ext.ftp.enabled", "false");
                if (UseEmbeddedFtp)
                {
                    // This address is later passed to GuaranteedGetFile as the FTP host and
                    // defaults to the machine's default IP address.
                    FtpHost = this.Helper.GetConfigValue("van.http.listener.address", NetworkUtil.GetDefaultIPAddress());
                    EmbeddedFtpServer ftp = EmbeddedFtpServer.Instance;
                    ftp.Start();
                    FtpUser = ftp.Username ?? "ftp";
                    FtpPass = ftp.Password ?? "ftp";
                    // Every collector instance attaches to the one shared server, so each instance
                    // receives every upload and filters by its own ExpectedFilename.
                    ftp.OnUpload += OnCucmUpload;
                    FtpSecure = false;
                    FtpPath = ".";
                    Logger.Info("Use embedded ftp server: host={0} user={1} pass={2}", FtpHost, FtpUser, StringUtil.CensorValue(FtpPass));
                }
                else
                {
                    FtpHost = helper.GetConfigValue("van.ext.ftp.host", null);
                    FtpUser = helper.GetConfigValue("van.ext.ftp.user", null);
                    FtpPass = helper.GetConfigValue("van.ext.ftp.pass", null);
                    // External mode needs host, user, password and access path; any missing one
                    // throws, which fails construction after logging.
                    if (string.IsNullOrEmpty(FtpHost))
                        throw new Exception("External ftp host is not provided");
                    if (string.IsNullOrEmpty(FtpUser) || string.IsNullOrEmpty(FtpPass))
                        throw new Exception("External ftp username or password are not provided");
                    // Secure FTP is on only for the exact value "true".
                    FtpSecure = "true" == helper.GetConfigValue("van.ext.ftp.secure", null);
                    FtpPath = helper.GetConfigValue("van.ext.ftp.path", ".");
                    ExtFtpFilePath = helper.GetConfigValue("van.ext.ftp.fileAccessPath", null);
                    if (string.IsNullOrEmpty(ExtFtpFilePath))
                        throw new Exception("File access path for external ftp are not provided");
                    Logger.Info("Use external ftp server: host={0} user={1} pass={2} secure={3} accessPath={4}",
                                FtpHost, FtpUser, StringUtil.CensorValue(FtpPass), FtpSecure, ExtFtpFilePath);
                }
            }
            catch (Exception ex)
            {
                Logger.Error(ex, "Unable to initialize CUCM CDR collector for system {0} #{1}", system.name, system.id);
                throw;
            }
        }

        public override void Dispose()
        {
            // Detaches from the shared embedded server's event; this runs in either mode.
            EmbeddedFtpServer.Instance.OnUpload -= OnCucmUpload;
        }

        public override TestConnectionStatus TestConnection()
        {
            try
            {
                // Round-trips the current time through the CUCM date string format before building
                // the query window.
                DateTime end = CucmRemote.CucmDateFromString(CucmRemote.CucmDateString(DateTime.Now));
                if (end.Minute <= 0)
                {
                    // At minute zero the window would be empty, so the end moves back one minute:
                    // 14:00 becomes 13:59 with start 13:00, while 14:25 gives start 14:00.
                    end = end.AddMinutes(-1);
                }
                DateTime start = end.AddMinutes(-1*end.Minute);
                IEnumerable<string> names = CucmRemote.GetFileList(start, end, true);
                // Only a null list fails; an empty list still counts as a working connection.
                return null != names ? new TestConnectionStatus(true) : new TestConnectionStatus(false, "CUCM API Call returns null list");
            }
            catch (WebException webException)
            {
                Logger.Error(webException, "Test connection failed for system {0} #{1}, {2}",
                    System.name, System.id, webException.Message);
                // Protocol errors are split by status: 403 maps to ApiCallError and 401 to
                // Unauthorized, while anything else returns only the message.
                if (webException.Status == WebExceptionStatus.ProtocolError &&
                    ((HttpWebResponse)webException.Response).StatusCode == HttpStatusCode.Forbidden)
                {
                    var errorDetails = new TestConnectionError(
                        webException.Message, TestConnectionStatus.ErrorCode.ApiCallError);
                    return new TestConnectionStatus(false, errorDetails);
                }
                if (webException.Status == WebExceptionStatus.ProtocolError &&
                    ((HttpWebResponse)webException.Response).StatusCode == HttpStatusCode.Unauthorized)
                {
                    var errorDetails = new TestConnectionError(
                        webException.Message, TestConnectionStatus.ErrorCode.Unauthorized);
                    return new TestConnectionStatus(false, errorDetails);
                }

                return new TestConnectionStatus(false, webException.Message);
            }
            catch (CucmEmptyResponseException cdExp)
            {
                Logger.Error(cdExp, "Test connection failed for system {0} #{1}, {2}",
                    System.name, System.id, cdExp.Message);
                // The user-facing text comes from configuration, with the given fallback; empty
                // responses and overuse share the DataPollError code and differ only in their
                // message.
                var currentErrorMsg = InfrastructureConfigManager.GetMessage(
                    InfrastructureMessageType.ValidationError_UnableToGetCdrList,
                    "CUCM",
                    "Something went wrong. Please contact Sellano technical support."
                    );

                var errorDetails = new TestConnectionError(
                    currentErrorMsg,
                    TestConnectionStatus.ErrorCode.DataPollError); 

                return new TestConnectionStatus(false, errorDetails);
            }
            catch (CucmOveruseException overuseExp)
            {
                Logger.Error(overuseExp, "Test connection failed for system {0} #{1}, {2}",
                    System.name, System.id, overuseExp.Message);
                var currentErrorMsg = InfrastructureConfigManager.GetMessage(
                    InfrastructureMessageType.ValidationError_ApiOveruse,
                    "CUCM",
                    "Something went wrong. Please contact Sellano technical support."
                    );

                var errorDetails = new TestConnectionError(
                    currentErrorMsg,
                    TestConnectionStatus.ErrorCode.DataPollError);

                return new TestConnectionStatus(false, errorDetails);
            }
            catch (Exception e)
            {
                Logger.Error(e, "Test connection failed for system {0} #{1}, {2}", System.name, System.id, e.Message);
                return new TestConnectionStatus(false, e.Message);
            }
        }

        private void OnCucmUpload(string endPoint, string filename, MemoryStream stream)
        {
            try
            {
                Logger.Trace("OnCucmUpload: Received {0} from {1} with {2} bytes", filename, endPoint, stream.Length);
                // Only the last path segment is kept, so an upload named /dir/sub/cdr_1 matches
                // the expected name cdr_1; a name made only of slashes is left unchanged.
                string[] modPath = filename.Split(new[] {'/'}, StringSplitOptions.RemoveEmptyEntries);
                if (modPath.Any())
                {
                    filename = modPath[modPath.Count() - 1];
                }
                if (null == ExpectedFilename || !ExpectedFilename.Equals(filename))
                    return;
                // Failure is signalled through the flag, which GetFiles checks after the fetch
                // returns and turns into an exception.
                if (!UploadAdrData(filename, Encoding.UTF8.GetString(stream.ToArray()))) UploadFailed = true;
            }
            catch (Exception ex)
            {
                Logger.Error(ex, "Exception occurred in CUCM upload event on file {0} from {1}", filename, endPoint);
                // An exception marks failure only when it concerns the expected file, so errors on
                // other uploads do not affect this fetch.
                if (null != ExpectedFilename && ExpectedFilename.Equals(filename)) UploadFailed = true;
            }
        }

        protected bool UploadAdrData(string filename, string data)
        {
            // Document names combine system and file, so system cucm1 and file cdr_1 give
            // cucm1:cdr_1; metadata is serialized only when Metadata exists.
            string name = string.Format("{0}:{1}", System.name, filename);
            string meta = Metadata != null ? StringDataUtil.ComposeData(Metadata) : null;
            return UploadDocument(name, meta, data, false);
        }

        protected void ReceiveIncomingFile(string filename)
        {
            var filePath = Path.Combine(ExtFtpFilePath, filename);
            var fileInfo = new FileInfo(filePath);
            if (!fileInfo.Exists)
            {
                // A missing file throws, so GetFiles keeps the name for the next poll.
                throw new Exception("Expected incoming file not found: " + filePath);
            }
            var data = File.ReadAllText(filePath);
            if (!UploadAdrData(filename, data)) throw new Exception("Upload of received file failed: " + filePath);
            Logger.Debug("File received via external ftp server: {0}", filePath);
            // The file is deleted only after a successful upload. If the upload fails, the file
            // stays in place.
            fileInfo.Delete();
        }


        /// <summary>
        /// Returns false when there is nothing to fetch. A copy is iterated so that names can be
        /// removed. A name is removed only after its fetch and its upload succeed, so an exception
        /// leaves it and the rest for the next poll.
        /// </summary>
        protected bool GetFiles()
        {
            if (FileNames == null || FileNames.Count <= 0) return false;
            // The embedded server is started again before every batch, as it is during
            // initialization.
            if (UseEmbeddedFtp) EmbeddedFtpServer.Instance.Start();
            foreach (var filename in FileNames.ToArray())
            {
                // The expected name and a cleared flag must be in place before the fetch, since
                // the upload event may fire during it.
                ExpectedFilename = filename;
                UploadFailed = false;
                CucmRemote.GuaranteedGetFile(FtpHost, FtpUser, FtpPass, FtpPath, filename, FtpSecure, true);
                // This check relies on the upload event having run by the time GuaranteedGetFile
                // returns.
                if (UploadFailed) throw new Exception("Upload of received file failed: " + filename);
                // In external mode the pushed file is read from the access path and deleted after
                // its upload.
                if (!UseEmbeddedFtp) ReceiveIncomingFile(filename);
                FileNames.Remove(filename);
            }
            return true;
        }
    }
}
