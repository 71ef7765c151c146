/*
 * Moves files between a local folder pair and the service, for a collector whose system record is
 * built in code rather than configured by a client. Each Poll first reads the root path from
 * configuration and makes sure its Download and Upload subfolders exist. It then pulls every
 * pending document from the service into Download, and then sends every file found in Upload. The
 * folder fields are set only by Init, so the download and upload steps rely on Poll calling it
 * first.
 */
using System;
using System.IO;
using NLog;
using Sellano.Common;

namespace Sellano.vAnalytics.Collector
{
    public sealed class CustomDataCollector : DataCollector
    {
        private const string SystemName = "CustomDataSystem";
        public override string DocumentType { get { return DocTypeUpload; } }
        private static readonly Logger Logger = LogManager.GetCurrentClassLogger();
        private string _dnFolder;
        private string _upFolder;
        private const string DocTypeUpload = "CustomDataUpload";

        internal CustomDataCollector()
            : base(GenerateSystemAssocWithCustomDataCollector())
        {
        }

        /// <summary>
        /// Builds the system record handed to the base constructor from fixed values, with an id of
        /// -1, instead of values taken from client configuration.
        /// </summary>
        private static VAS.ViSystem GenerateSystemAssocWithCustomDataCollector()
        {
            return new VAS.ViSystem
                       {
                           id = -1,
                           name = SystemName,
                           type = "CUSTOM"
                       };
        }

        public override bool Poll()
        {
            Init();
            DoDownload();

            DoUpload();
            return true;
        }

        public override Utils.TestConnectionStatus TestConnection()
        {
            throw new NotSupportedException("CustomDataCollector is not intended for configuration by the client. TestConnection is irrelevant.");
        } 

        #region Download
        private void DoDownload()
        {
            var _ = Helper;

            VRS.Document documentDn;
            // Keeps asking the service for the next document until it returns null. A document is
            // acknowledged only after its file has been written, so a document that fails is not
            // acknowledged and the loop stops at it.
            while ((documentDn = ServiceWrapper.Instance.Download()) != null)
            {
                try
                {
                    // Both paths are resolved to absolute form, so a name such as ..\x, which
                    // resolves beside the Download folder rather than inside it, fails the prefix
                    // check below. The trailing separator keeps a sibling folder such as Download2
                    // from matching the prefix.
                    var baseDir = Path.GetFullPath(_dnFolder).TrimEnd('\\', Path.DirectorySeparatorChar) + Path.DirectorySeparatorChar;
                    var path = Path.GetFullPath(_dnFolder + "\\" + documentDn.name);
                    if (!path.StartsWith(baseDir, StringComparison.OrdinalIgnoreCase))
                    {
                        throw new IOException("Document name resolves outside the download folder: " + documentDn.name);
                    }
                    using (var fs = new FileStream(path, FileMode.Create))
                    {
                        ZipUtil.UnZip(new MemoryStream(documentDn.zipBody), fs);
                    }
                    ServiceWrapper.Instance.DownloadAck(documentDn);
                }
                catch (Exception e)
                {
                    Logger.Error(e, "Unable to save document to download folder: {0}", documentDn.name);
                    // Returning instead of throwing lets Poll go on to the upload step after a
                    // failed download.
                    return;
                }
            }
        }
        #endregion
                
        #region Upload
        private void DoUpload()
        {
            foreach (var file in Directory.GetFiles(_upFolder))
            {
                var fs = new FileStream(file, FileMode.Open);
                bool uploaded;
                try
                {
                    // Each file is zipped and sent under its bare file name, and the result from
                    // the base class decides whether the file is removed.
                    uploaded = UploadDocument(Path.GetFileName(file), null, ZipUtil.Zip(fs));
                }
                finally
                {
                    if (fs != null) fs.Dispose();
                }
                // The file is deleted only when the upload reported success. Otherwise it stays
                // in place; an exception while zipping leaves Poll.
                if (uploaded) File.Delete(file);
            }
        } 
        #endregion

        #region Configuration
        private void Init()
        {
            var helper = Helper;
            // With no configured value the root is null, and string concatenation treats it as
            // empty, which gives the relative folders \Download and \Upload.
            var root = helper.GetConfigValue("van.customData.path", null);
            _dnFolder = root + @"\Download";
            CheckFolder(_dnFolder);
            _upFolder = root + @"\Upload";
            CheckFolder(_upFolder);
        }

        /// <summary>
        /// Creates the folder when it is absent; Directory.CreateDirectory also creates any missing
        /// parent folders.
        /// </summary>
        private static void CheckFolder(string folder)
        {
            if (!Directory.Exists(folder))
            {
                Directory.CreateDirectory(folder);
            }
        }
        #endregion
    }
}
