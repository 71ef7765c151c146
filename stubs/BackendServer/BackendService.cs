// Stands in for the collector's back-end server: the operations of its four SOAP services, served
// from the data folder, with everything received written into the output folder (see README.md).
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using System.Xml;
using System.Xml.Serialization;
using Sellano.Common;
using Sellano.vAnalytics.RDS;
using Sellano.vAnalytics.VAS;
using Sellano.vAnalytics.VRS;
using Endpoint = Sellano.vAnalytics.VAS.Endpoint;

namespace BackendServer
{
    /// <summary>
    /// A user of users.xml. sessionTimeout is the number of idle seconds after which a session
    /// expires (0: never).
    /// </summary>
    public class UserEntry
    {
        [XmlAttribute] public string name;
        [XmlAttribute] public string password;
        [XmlAttribute] public bool admin;
        [XmlAttribute] public string loggingLevel;
        [XmlAttribute] public double sessionTimeout;
    }

    public class BackendService
    {
        public const string Namespace = "http://van.webservice.sellano.com/";

        private class Session
        {
            public string Id;
            public UserEntry User;
            public string AppType;
            public DateTime LastUsed;
            public bool Superseded;
        }

        private readonly string _data;
        private readonly string _output;
        private readonly Dictionary<string, Session> _sessions = new Dictionary<string, Session>();
        private readonly Dictionary<long, ViSystem> _savedSystems = new Dictionary<long, ViSystem>();
        private readonly Dictionary<string, Document> _lastDocuments = new Dictionary<string, Document>();
        private readonly HashSet<long> _acknowledged = new HashSet<long>();
        private long _savedMark;
        private long _sequence;

        public BackendService(string dataDir, string outputDir)
        {
            _data = dataDir;
            _output = outputDir;
            Directory.CreateDirectory(_output);
            // Numbering goes on after the files of an earlier run in the same output folder.
            foreach (var file in Directory.GetFiles(_output, "*", SearchOption.AllDirectories))
            {
                long number;
                string name = Path.GetFileName(file);
                if (name.Length > 6 && long.TryParse(name.Substring(0, 6), out number))
                {
                    _sequence = Math.Max(_sequence, number);
                }
            }
        }

        /// <summary>
        /// Runs one operation of the service at the URL path; the result is what the operation
        /// returns (null for none).
        /// </summary>
        public object Call(string path, string operation, XmlElement call)
        {
            Func<string, string> text = name =>
            {
                var node = call.ChildNodes.OfType<XmlElement>().FirstOrDefault(e => e.LocalName == name);
                return node == null ? null : node.InnerText;
            };
            string service = path.Substring(path.LastIndexOf('/') + 1);
            if (service == "vAnalyticsDataCollectorService" && operation == "login")
            {
                return Login(text("username"), text("password"), SoapServer.ReadAll<ClientInfo>(call, "clientInfo").FirstOrDefault());
            }
            if (service == "vAnalyticsDataCollectorService" && operation == "logout")
            {
                Session ended;
                if (_sessions.TryGetValue(text("sessionId") ?? "", out ended))
                {
                    _sessions.Remove(ended.Id);
                    AppendLine("sessions.txt", "logout", ended.User.name, ended.Id);
                }
                return null;
            }

            Session session = Check(text("sessionId"));
            switch (service + "." + operation)
            {
                case "vAnalyticsDataCollectorService.refresh":
                    return NewSessionInfo(session, session.Id);
                case "vAnalyticsDataCollectorService.getConfig":
                    return ReadList<ConfigValue>("config.xml");
                case "vAnalyticsDataCollectorService.getSystemTypeCodes":
                    return ReadList<Code>("codes.xml");
                case "vAnalyticsDataCollectorService.getSystems":
                    return Systems();
                case "vAnalyticsDataCollectorService.getSystemData":
                {
                    var systems = Systems();
                    long mark = Math.Max(FileMark("systems.xml"), _savedMark);
                    bool changed = long.Parse(text("fromTimeMark")) < mark;
                    return new SystemDataContainer
                    {
                        ViSystem = changed ? systems.Where(s => !IsDeleted(s.status)).ToArray() : null,
                        deletedSystemIds = changed ? JoinIds(systems.Where(s => IsDeleted(s.status)).Select(s => s.id)) : null,
                        timeMark = mark
                    };
                }
                case "vAnalyticsDataCollectorService.getEndpointData":
                {
                    var endpoints = ReadList<Endpoint>("endpoints.xml");
                    long mark = FileMark("endpoints.xml");
                    bool changed = long.Parse(text("fromTimeMark")) < mark;
                    return new EndpointDataContainer
                    {
                        Endpoint = changed ? endpoints.Where(e => !IsDeleted(e.status)).ToArray() : null,
                        deletedEndpointIds = changed ? JoinIds(endpoints.Where(e => IsDeleted(e.status)).Select(e => e.id)) : null,
                        timeMark = mark
                    };
                }
                case "vAnalyticsDataCollectorService.getXData":
                {
                    // The data container's element types carry no fields, so only the mark and the
                    // items of xdata.xml travel, when the file changed after the caller's mark.
                    long mark = FileMark("xdata.xml");
                    if (long.Parse(text("fromTimeMark")) >= mark)
                    {
                        return new DataContainer { timeMark = DateTimeOffset.UtcNow.ToUnixTimeMilliseconds() };
                    }
                    var document = new XmlDocument();
                    document.Load(Path.Combine(_data, "xdata.xml"));
                    var data = SoapServer.Read<DataContainer>(document.DocumentElement);
                    data.timeMark = mark;
                    return data;
                }
                case "vAnalyticsDataCollectorService.saveSystem":
                {
                    var system = SoapServer.ReadAll<ViSystem>(call, "system").First();
                    if (system.id == 0)
                    {
                        system.id = Systems().Select(s => s.id).DefaultIfEmpty(0).Max() + 1;
                    }
                    _savedSystems[system.id] = system;
                    _savedMark = DateTimeOffset.UtcNow.ToUnixTimeMilliseconds();
                    WriteList(Path.Combine("saved-systems", Next() + "-" + system.id + ".xml"), "systems", "system", new[] { system });
                    return null;
                }
                case "vAnalyticsDataCollectorService.syncTmsEndpoints":
                {
                    var endpoints = SoapServer.ReadAll<Endpoint>(call, "endpoints");
                    WriteList(Path.Combine("synced-endpoints", Next() + ".xml"), "endpoints", "endpoint", endpoints);
                    return endpoints.Length;
                }
                case "vAnalyticsDataCollectorService.log":
                    foreach (var activity in SoapServer.ReadAll<Activity>(call, "activities"))
                    {
                        AppendLine("activities.txt", activity.timeSpecified ? activity.time.ToString("o") : "",
                            activity.type, activity.systemIdSpecified ? activity.systemId.ToString() : "", activity.description);
                    }
                    return null;
                case "vReceiverService.upload":
                    return Upload(SoapServer.ReadAll<Document>(call, "document").First());
                case "vReceiverService.getLastDocument":
                {
                    Document last;
                    _lastDocuments.TryGetValue(text("systemId") + "/" + text("docType"), out last);
                    return last;
                }
                case "vReceiverService.download":
                    return Downloads().FirstOrDefault(d => !_acknowledged.Contains(d.id));
                case "vReceiverService.downloadAck":
                    _acknowledged.Add(long.Parse(text("docId")));
                    AppendLine("downloads-acked.txt", text("docId"));
                    return null;
                case "vrtReceiverService.updateSystem":
                case "vrtReceiverService.updateEndpoint":
                case "vrtReceiverService.updateByVmon":
                    string kind = operation == "updateByVmon" ? "vmon" : operation.Substring(6).ToLowerInvariant();
                    WriteFile(Path.Combine("realtime", Next() + "-" + kind + ".json"),
                        Encoding.UTF8.GetBytes(text("rtDoc") ?? ""));
                    return null;
                case "vrtReceiverService.message":
                    AppendLine("messages.txt", text("message"));
                    return null;
                case "roomService.getRooms":
                    return ReadList<Room>("rooms.xml");
                case "roomService.syncRooms":
                    WriteList(Path.Combine("synced-rooms", Next() + ".xml"), "rooms", "room", SoapServer.ReadAll<Room>(call, "rooms"));
                    return null;
            }
            throw new SoapFault("Unknown operation " + operation + " at " + path);
        }

        private SessionInfo Login(string username, string password, ClientInfo client)
        {
            var user = ReadList<UserEntry>("users.xml").FirstOrDefault(u => u.name == username);
            PwdCipher cipher = CipherFactory.Create("SimpleCipher", username);
            string plain;
            try
            {
                plain = cipher.Decrypt(password);
            }
            catch (FormatException)
            {
                plain = null;
            }
            if (user == null || plain != user.password)
            {
                AppendLine("sessions.txt", "login refused", username);
                throw new SoapFault("Invalid user name or password");
            }

            string appType = client == null ? null : client.appType;
            // A new login of the same user and application makes the older sessions answer that
            // another active session is running.
            foreach (var other in _sessions.Values.Where(s => s.User.name == username && s.AppType == appType))
            {
                other.Superseded = true;
            }
            var session = new Session { Id = Guid.NewGuid().ToString("N"), User = user, AppType = appType, LastUsed = DateTime.UtcNow };
            _sessions[session.Id] = session;
            AppendLine("sessions.txt", "login", username, session.Id, appType,
                client == null ? null : client.computerName, client == null ? null : client.version);
            return NewSessionInfo(session, cipher.Encrypt(session.Id));
        }

        private SessionInfo NewSessionInfo(Session session, string sessionId)
        {
            return new SessionInfo
            {
                sessionId = sessionId,
                admin = session.User.admin,
                loggingLevel = session.User.loggingLevel,
                lastConfigUpdatedTime = FileMark("config.xml")
            };
        }

        private Session Check(string sessionId)
        {
            Session session;
            if (sessionId == null || !_sessions.TryGetValue(sessionId, out session))
            {
                throw new SoapFault("Session expired");
            }
            if (session.Superseded)
            {
                throw new SoapFault("Another active session is already running for user " + session.User.name);
            }
            if (session.User.sessionTimeout > 0 && DateTime.UtcNow - session.LastUsed > TimeSpan.FromSeconds(session.User.sessionTimeout))
            {
                _sessions.Remove(sessionId);
                AppendLine("sessions.txt", "expired", session.User.name, sessionId);
                throw new SoapFault("Session expired");
            }
            session.LastUsed = DateTime.UtcNow;
            return session;
        }

        private long Upload(Document document)
        {
            long id = ++_sequence;
            byte[] body = document.zipBody != null ? ZipUtil.UnZip(document.zipBody) : Encoding.UTF8.GetBytes(document.body ?? "");
            document.id = id;
            document.zipBody = null;
            document.body = null;
            WriteList(Path.Combine("documents", id.ToString("D6") + ".xml"), "documents", "document", new[] { document });
            WriteFile(Path.Combine("documents", id.ToString("D6") + ".body"), body);
            _lastDocuments[document.systemId + "/" + document.docType] = document;
            return id;
        }

        /// <summary>
        /// The files of the downloads folder, numbered from 1 in name order, as gzip documents.
        /// </summary>
        private IEnumerable<Document> Downloads()
        {
            string folder = Path.Combine(_data, "downloads");
            if (!Directory.Exists(folder))
            {
                yield break;
            }
            long id = 0;
            foreach (var file in Directory.GetFiles(folder).OrderBy(f => f, StringComparer.Ordinal))
            {
                id++;
                using (var input = File.OpenRead(file))
                {
                    yield return new Document
                    {
                        id = id,
                        name = Path.GetFileName(file),
                        zipBody = ZipUtil.Zip(input),
                        collectionTime = File.GetLastWriteTimeUtc(file),
                        collectionTimeSpecified = true
                    };
                }
            }
        }

        /// <summary>
        /// The systems of systems.xml, replaced or joined by the ones saved since the start.
        /// </summary>
        private ViSystem[] Systems()
        {
            var systems = ReadList<ViSystem>("systems.xml").Where(s => !_savedSystems.ContainsKey(s.id));
            return systems.Concat(_savedSystems.Values).OrderBy(s => s.id).ToArray();
        }

        private static bool IsDeleted(string status)
        {
            return "deleted".Equals(status, StringComparison.OrdinalIgnoreCase);
        }

        private static string JoinIds(IEnumerable<long> ids)
        {
            string joined = string.Join(",", ids);
            return joined.Length == 0 ? null : joined;
        }

        /// <summary>
        /// The last change of a data file in milliseconds since 1970 (0 when it is missing).
        /// </summary>
        private long FileMark(string file)
        {
            string path = Path.Combine(_data, file);
            return File.Exists(path) ? new DateTimeOffset(File.GetLastWriteTimeUtc(path)).ToUnixTimeMilliseconds() : 0;
        }

        private T[] ReadList<T>(string file)
        {
            string path = Path.Combine(_data, file);
            if (!File.Exists(path))
            {
                return new T[0];
            }
            var document = new XmlDocument();
            document.Load(path);
            return SoapServer.ReadAll<T>(document.DocumentElement, null);
        }

        private void WriteList<T>(string file, string root, string item, T[] items)
        {
            var text = new StringBuilder();
            using (var w = XmlWriter.Create(text, new XmlWriterSettings { Indent = true, OmitXmlDeclaration = true }))
            {
                w.WriteStartElement(root);
                foreach (var x in items)
                {
                    SoapServer.Write(w, item, x);
                }
                w.WriteEndElement();
            }
            WriteFile(file, Encoding.UTF8.GetBytes(text.ToString()));
        }

        private string Next()
        {
            return (++_sequence).ToString("D6");
        }

        private void WriteFile(string file, byte[] content)
        {
            string path = Path.Combine(_output, file);
            Directory.CreateDirectory(Path.GetDirectoryName(path));
            File.WriteAllBytes(path, content);
        }

        private void AppendLine(string file, params string[] fields)
        {
            string line = string.Join("\t", fields.Select(f => (f ?? "").Replace("\r", "").Replace("\n", "\\n").Replace("\t", " ")));
            File.AppendAllText(Path.Combine(_output, file), DateTime.Now.ToString("o") + "\t" + line + Environment.NewLine);
        }
    }
}
