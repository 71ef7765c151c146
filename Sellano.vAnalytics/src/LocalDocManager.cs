using System;
using System.Data;
using System.IO;
using System.Threading;
using Newtonsoft.Json;
using NLog;
using Sellano.Common;
using Sellano.vAnalytics.Utils;
using Sellano.vAnalytics.VRS;

namespace Sellano.vAnalytics
{
    // this class should apply access control, but we exercise less to no access control
    // for simplicity
    
    public class LocalDocManager
    {
        /// <summary>
        /// Disk-backed FIFO of documents. Metadata rows are checkpointed to document.ndx, and
        /// changes since the last checkpoint are appended to document.txn, one line each. Each body
        /// lives in its own gzip file under BufferPath.
        /// </summary>
        private static readonly Logger Logger = LogManager.GetCurrentClassLogger();
        /// <summary>
        /// Fixed when the type is first used, so AppDataHome must be set before that.
        /// </summary>
        private static readonly string BufferPath = Path.Combine(AppConstant.AppDataHome, "Collector");

        private const string Tbl = "DocIndex";
        private readonly String _indexFile;
        private readonly String _indexFileTmp;
        private readonly String _txnLogFile;
        private readonly DataSet _dataSet;
        private readonly DataTable _dataTable;

        /// <summary>
        /// Static, so the count is shared by all instances; it only decides when Persist writes a
        /// checkpoint.
        /// </summary>
        private static int TxnCounter = 0;

        public LocalDocManager()
        {
            _indexFile = Path.Combine(BufferPath, "document.ndx");
            _indexFileTmp = _indexFile + ".tmp";
            _txnLogFile = Path.Combine(BufferPath, "document.txn");

            if (!Directory.Exists(BufferPath))
            {
                Directory.CreateDirectory(BufferPath);
            }

            // The full index is preferred. A lone .tmp means a checkpoint was cut off after the
            // old index was deleted and before the rename.
            String checkpointFile = File.Exists(_indexFile)
                ? _indexFile
                : (File.Exists(_indexFileTmp) ? _indexFileTmp : null);

            bool loaded = false;

            if (checkpointFile != null)
            {
                try
                {
                    _dataSet = DataSetSerializer.Load(checkpointFile);
                    _dataTable = _dataSet.Tables[Tbl];
                    
                    Logger.Info("Loaded store from {0} with {1} records", checkpointFile, _dataTable.Rows.Count);

                    // The log is replayed only on top of a complete index.
                    if (File.Exists(_txnLogFile) && checkpointFile == _indexFile)
                    {
                        LoadTxnFile();
                    }

                    if (checkpointFile == _indexFileTmp)
                    {
                        // The persist process was interrupted in the middle. Recover now.

                        if (File.Exists(_txnLogFile))
                        {
                            // leave this txn aside
                            Logger.Debug("Recover local storage: removing {0}", _txnLogFile);
                            // The .tmp snapshot was taken after the last log line was written, so
                            // the log holds nothing the snapshot lacks.
                            File.Delete(_txnLogFile);
                        }

                        // Completes the interrupted checkpoint so the next start takes the normal
                        // path.
                        File.Move(_indexFileTmp, _indexFile);
                        Logger.Warn("Local storage recovered");
                    }

                    // remove data files that are no longer indexed
                    Cleanup();

                    loaded = true;
                }
                catch (Exception ex)
                {
                    // Any failure in load, replay, recovery or cleanup drops the stored state and
                    // starts empty. Body files still on disk are not removed here.
                    Logger.Error(ex, "Index file corrupted");
                }
            }

            if (!loaded)
            {
                // we just start from a clean outset
                
                _dataSet = new DataSet("Store");
                _dataTable = new DataTable(Tbl);
                // Rows are read by position elsewhere: 0 is the Document, 1 is the body file path.
                _dataTable.Columns.Add(new DataColumn("Doc", typeof(Document)));
                _dataTable.Columns.Add(new DataColumn("File", typeof(string)));
                _dataSet.Tables.Add(_dataTable);
            }
        }

        private void LoadTxnFile()
        {
            using (StreamReader reader = File.OpenText(_txnLogFile))
            {
                int inCount = 0, outCount = 0;
                try
                {
                    String line;
                    while ((line = reader.ReadLine()) != null)
                    {
                        // A line starting with '-' is a dequeue record holding a file path; any
                        // other line is one XML Txn. An empty line, or a dequeue on an empty
                        // table, throws into the outer catch and ends the replay there.
                        if (line[0] == '-')
                        {
                            String lastFile = line.Substring(1);
                            DataRow firstRow = _dataTable.Rows [0];
                            String firstFile = (String)firstRow[1];

                            // Dequeue always removes the head, so the record must match the first
                            // row. On a mismatch the row is kept.
                            if (firstFile == lastFile)
                            {
                                _dataTable.Rows.RemoveAt(0);
                                Logger.Trace("{0} dequeued", firstFile);
                                outCount++;
                            }
                            else
                            {
                                Logger.Error("{0} corrupted: file {1} not seen", _txnLogFile, firstFile);
                            }
                        }
                        else
                        {
                            // it's an XML transaction record representing a document

                            try
                            {
                                // A bad enqueue line is logged and skipped, and replay continues.
                                Txn txn = XmlSerializerUtil.Deserialize<Txn>(line);
                                _dataTable.Rows.Add(new object[] { txn.Doc, txn.File });
                                Logger.Trace("{0} enqueued", txn.File);
                                inCount++;
                            }
                            catch (Exception ex)
                            {
                                Logger.Error("unable to load line '{0}': {1}", line, ex.Message);
                            }
                        }
                    }
                }
                catch (Exception ex)
                {
                    Logger.Error(ex, "{0} corrupted", _txnLogFile);
                }

                // For example, 5 enqueues and 3 dequeues log "5-3=2".
                Logger.Debug("Txn log applied: rows changed {0}-{1}={2}", inCount, outCount, inCount-outCount);
            }
        }

        private void Cleanup()
        {
            // Matches body files named counter_systemId_docType_timestamp.gz, and any other file
            // in BufferPath whose name has two underscores.
            var files = Directory.GetFiles(BufferPath, "*_*_*");

            foreach (var f in files)
            {
                bool seen = false;
                foreach (DataRow row in _dataTable.Rows)
                {
                    String indexedFile = (String)row[1];
                    // Full paths are compared, which works because both the stored paths and
                    // GetFiles results are built from BufferPath.
                    if (f == indexedFile)
                    {
                        seen = true;
                        break;
                    }
                }

                if (!seen)
                {
                    File.Delete(f);
                    Logger.Warn("Deleted orphanated file {0}", f);
                }
            }
        }

        private void Persist(String txn)
        {
            Logger.Trace("TxnLog: " + txn);

            // The line is logged before any checkpoint, so the snapshot already contains it.
            PersistLog(txn);
            // The pre-increment with % 1000 == 1 checkpoints on calls 1, 1001, 2001 and so on, so
            // the first Persist after start writes a full index. The order is: save .tmp, delete
            // index, delete log, rename. A crash after the index is deleted leaves the .tmp that
            // the constructor recovers.
            if (++TxnCounter % 1000 == 1)
            {
                DataSetSerializer.Save(_dataSet, _indexFileTmp);
                if (File.Exists(_indexFile))
                {
                    File.Delete(_indexFile);
                }
                File.Delete(_txnLogFile);
                File.Move(_indexFileTmp, _indexFile);
            }
        }

        private void PersistLog(String txn)
        {
            using (StreamWriter writer = File.AppendText(_txnLogFile))
            {
                writer.WriteLine(txn);
            }
        }

        /// <summary>
        /// Reads the count without taking the lock.
        /// </summary>
        public int Size()
        {
            return _dataTable.Rows.Count;
        }

        /// <summary>
        /// The row and the log line hold a body-less clone, and the body goes to its own file.
        /// PulseAll wakes a Peek waiting on an empty queue.
        /// </summary>
        public void Enqueue(Document doc)
        {
            lock (_dataTable)
            {
                Document shallow = ShallowClone(doc); // to keep the body from binlog

                // Only the clone is stamped, in UTC; the caller's document keeps its own time.
                shallow.collectionTime = DateTime.UtcNow;
                shallow.collectionTimeSpecified = true;

                String zipBodyFile = SaveBody(doc);

                _dataTable.Rows.Add(new object[]{shallow, zipBodyFile});

                Persist(XmlSerializerUtil.Serialize<Txn>(new Txn{Doc = shallow, File = zipBodyFile}));

                Monitor.PulseAll(_dataTable);
            }
        }

        /// <summary>
        /// Static and restarts at 1 with each process; the timestamp and the File.Exists loop keep
        /// names distinct across restarts.
        /// </summary>
        private static int _counter = 0;

        private String SaveBody(Document doc)
        {
            String dataFile = "dataFile";

            lock (this)
            {
                // Make a file with a distinct name
                do
                {
                    // Format is counter_systemId_docType_yyyyMMdd_HHmmssfff.gz, using local time
                    // rather than UTC.
                    String fileName =String.Format("{0}_{1}_{2}_{3}.gz", ++_counter, doc.systemId, doc.docType, DateTime.Now.ToString("yyyyMMdd_HHmmssfff"));
                    dataFile = Path.Combine(BufferPath, fileName);
                } while (File.Exists(dataFile));

                using (Stream dataStream = new FileStream(dataFile, FileMode.Create)) {
                    // A zipBody that is already set is written as-is; otherwise body is compressed
                    // here.
                    if (doc.zipBody == null)
                    {
                        ZipUtil.Zip(doc.body, dataStream);
                    }
                    else
                    {
                        dataStream.Write(doc.zipBody, 0, doc.zipBody.Length);
                    }
                }

                return dataFile;
            }
        }

        /// <summary>
        /// Clones by an XML round trip with body and zipBody cleared. The finally restores both, so
        /// the caller's document is unchanged even if serialization throws.
        /// </summary>
        private Document ShallowClone(Document doc)
        {
            String bodyHolder = doc.body;
            byte[] zipHolder = doc.zipBody;

            doc.body = null;
            doc.zipBody = null;

            try
            {
                // NOTE:
                // Serializing the whole doc is not efficient when the doc is a Exception that carried
                // a very long stack trace message.
                // But, it's not our concern for now, because the framework enforces us to produce only
                // subset of POJOs and properties. The docs set will never contain exception records.
                // To improve it, define a interface that itemize fields for shallow cloning, instead
                // of the hack below that throws away the heavy body.
                //
                String serialized = XmlSerializerUtil.Serialize<Document>(doc);
                return XmlSerializerUtil.Deserialize<Document>(serialized);
            }
            finally
            {
                doc.body = bodyHolder;
                doc.zipBody = zipHolder;
            }
        }

        public class Txn
        {
            public String File; // data file name
            public Document Doc; // xml metadata
        }

        /// <summary>
        /// Throws when the queue is empty. The dequeue record is logged before the body file is
        /// deleted, so a crash in between leaves only an orphan file, which Cleanup removes on the
        /// next start.
        /// </summary>
        public void Dequeue()
        {
            DataRow first;
            String firstFile;

            lock (_dataTable)
            {
                first = _dataTable.Rows [0];
                firstFile = (String)first [1];
                _dataTable.Rows.RemoveAt(0);

                Persist("-"+firstFile);
                File.Delete(firstFile);
            }
        }

        /// <summary>
        /// When empty, waits up to 6 s for an Enqueue and returns null, so callers must loop. If
        /// the body file cannot be read, the metadata is returned with a null zipBody.
        /// </summary>
        public Document Peek()
        {
            lock (_dataTable)
            {
                if (_dataTable.Rows.Count == 0)
                {
                    Monitor.Wait(_dataTable, 6000);
                    return null; // we have to leave the lock scope
                }

                // The head row and its body file are read under the lock, so a Dequeue on another
                // thread cannot remove them in between.
                DataRow first = _dataTable.Rows [0];
                var shallow = ShallowClone((Document)first [0]); //copies all the properties to be published except the body
                try
                {
                    // returns the body as translated from the Http Response Body during collection
                    // which was stored in local file at that time
                    shallow.zipBody = StreamUtil.LoadFile((String)first[1]);
                }
                catch (Exception ex)
                {
                    // In this case, rows info remains in the index but the data file lost.
                    // This situation should not happen unless the file is removed by hand.
                    Logger.Error(ex, "Local storage corruption: data file lost: {0}", first[1]);
                }

                return shallow;
            }
        }

        /// <summary>
        /// Returns the stored body-less clone itself, scanning under the lock.
        /// </summary>
        public Document GetLastDocument(long systemId, string docType)
        {
            lock (_dataTable)
            {
                DataRowCollection rows = _dataTable.Rows;
                int count = rows.Count;
                // to find the latest content, we must iterate from back to front
                for (int i = count - 1; i >= 0; i--)
                {
                    DataRow row = rows[i];
                    var doc = (Document) row[0];
                    if (doc.systemId == systemId && doc.docType == docType)
                    {
                        return doc;
                    }
                }
            }

            return null;
        }
    }
}
