// Stands in for the devices with a web API that the collectors poll (Codian MCU/CTPS/ISDN XML-RPC,
// CUCM AXL/RisPort/CDR on Demand, VCS/TCS, Acano, Pexip, RMX, WebEx, Zoom, BlueJeans, RPRM, DMA,
// Vidyo portal): it answers each request from the files of a data folder, chosen by method, path
// and the call the request carries, writes every request to a log file, and pushes payloads back
// (HTTP POST, or an FTP upload for CUCM's get_file) when an answer file says so (see README.md).
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading;
using System.Web;
using System.Xml;

namespace DeviceServer
{
    internal static class Program
    {
        private static int Main(string[] args)
        {
            if (args.Length < 2 || args.Skip(1).Any(a => !a.Contains("=")))
            {
                Console.Error.WriteLine("usage: DeviceServer.exe <log file> [https://][<host>:]<port>=<data dir> [[<host>:]<port>=<data dir> ...]");
                return 1;
            }

            var log = new RequestLog(args[0]);
            foreach (var arg in args.Skip(1))
            {
                var split = arg.IndexOf('=');
                var address = arg.Substring(0, split).Contains(":") ? arg.Substring(0, split) : "127.0.0.1:" + arg.Substring(0, split);
                var device = new DeviceListener(address, arg.Substring(split + 1), log);
                device.Start();
                Console.WriteLine("Device stand-in listening on {0}/ from {1}", address.StartsWith("https://") ? address : "http://" + address, device.DataDir);
            }
            Thread.Sleep(Timeout.Infinite);
            return 0;
        }
    }

    /// <summary>
    /// One request as the answer files see it: its method, path, call name and parameters.
    /// </summary>
    public class Call
    {
        public string Method = "START";
        public string Path = "/";
        public string Name;
        public string Body = "";
        public NameValueCollection Query = new NameValueCollection();
        public NameValueCollection Form = new NameValueCollection();
        public XmlDocument Xml;

        public Call()
        {
        }

        public Call(HttpListenerRequest request)
        {
            Method = request.HttpMethod;
            Path = Uri.UnescapeDataString(request.Url.AbsolutePath);
            Query = request.QueryString;
            using (var reader = new StreamReader(request.InputStream, Encoding.UTF8))
                Body = reader.ReadToEnd();
            if (Body.TrimStart().StartsWith("<"))
            {
                Xml = new XmlDocument();
                try
                {
                    Xml.LoadXml(Body);
                    Name = CallName(Xml);
                }
                catch (XmlException)
                {
                    Xml = null;
                }
            }
            else if ((request.ContentType ?? "").Contains("x-www-form-urlencoded"))
                Form = HttpUtility.ParseQueryString(Body);
        }

        /// <summary>
        /// The call an XML body carries: the XML-RPC methodName, the SOAP body's first element, the
        /// command a DMA MessageBatch invokes, the last part of a WebEx bodyContent's xsi:type, or
        /// the RMX root and its ACTION's element.
        /// </summary>
        private static string CallName(XmlDocument xml)
        {
            var root = xml.DocumentElement;
            if (root.LocalName == "methodCall")
                return root["methodName"]?.InnerText.Trim();
            if (root.LocalName == "Envelope")
                return root.SelectSingleNode("*[local-name()='Body']/*")?.LocalName;
            if (root.LocalName == "MessageBatch")
                return (root.SelectSingleNode("//Atom[@type='String']") ?? root.SelectSingleNode("//Request/@commandId"))?.InnerText.Trim();
            var content = root.SelectSingleNode("//*[local-name()='bodyContent']") as XmlElement;
            if (content != null)
            {
                var type = content.GetAttribute("type", "http://www.w3.org/2001/XMLSchema-instance");
                return type.Substring(type.LastIndexOf('.') + 1);
            }
            var action = root.SelectSingleNode("//*[local-name()='ACTION']/*");
            return action == null ? null : root.LocalName + "." + action.LocalName;
        }

        /// <summary>
        /// A request parameter: from the query string, the form, an XML-RPC member or the first XML
        /// element of that local name; null when the request has none.
        /// </summary>
        public string Param(string name)
        {
            var value = Query[name] ?? Form[name];
            if (value != null || Xml == null)
                return value;
            var node = Xml.SelectSingleNode(string.Format("//member[name='{0}']/value", name))
                       ?? Xml.SelectSingleNode(string.Format("//*[local-name()='{0}']", name));
            return node?.InnerText.Trim();
        }

        /// <summary>
        /// Replaces each {name} in the text by the request parameter of that name.
        /// </summary>
        public string Expand(string text)
        {
            return Regex.Replace(text, @"\{(\w+)\}", m => Param(m.Groups[1].Value) ?? "");
        }
    }

    /// <summary>
    /// An answer file: an optional status line and headers (up to an empty line), then the body.
    /// A file without a status line is sent byte for byte (binary answers such as an archive).
    /// The headers Stub-Push and Stub-Ftp are actions of the stand-in, not sent.
    /// </summary>
    public class Answer
    {
        public int Status = 200;
        public string Reason;
        public List<KeyValuePair<string, string>> Headers = new List<KeyValuePair<string, string>>();
        public string Body;
        public byte[] Raw;

        public Answer(string file)
        {
            var text = File.ReadAllText(file);
            if (!text.StartsWith("HTTP/"))
            {
                Body = text;
                Raw = File.ReadAllBytes(file);
                return;
            }
            var reader = new StringReader(text);
            var status = reader.ReadLine().Split(new[] { ' ' }, 3);
            Status = int.Parse(status[1]);
            Reason = status.Length > 2 ? status[2] : null;
            string line;
            while (!string.IsNullOrEmpty(line = reader.ReadLine()))
            {
                var colon = line.IndexOf(':');
                Headers.Add(new KeyValuePair<string, string>(line.Substring(0, colon).Trim(), line.Substring(colon + 1).Trim()));
            }
            Body = reader.ReadToEnd();
        }

        public IEnumerable<string> Actions(string name)
        {
            return Headers.Where(h => h.Key.Equals(name, StringComparison.OrdinalIgnoreCase)).Select(h => h.Value);
        }

        public static string ContentType(string body)
        {
            var start = body.TrimStart();
            if (start.StartsWith("{") || start.StartsWith("["))
                return "application/json; charset=utf-8";
            return start.StartsWith("<") ? "text/xml; charset=utf-8" : "text/plain; charset=utf-8";
        }
    }

    /// <summary>
    /// One device: an HttpListener on 127.0.0.1 and a port, answering from one data folder. With a
    /// host name (which the run points at 127.0.0.1), it answers requests for that host only; with
    /// https://host:port, over TLS (Mono takes the certificate from ~/.config/.mono/httplistener).
    /// </summary>
    public class DeviceListener
    {
        public readonly string Address;
        public readonly string DataDir;
        private readonly RequestLog _log;
        private readonly HttpListener _listener = new HttpListener();
        private readonly Dictionary<string, int> _counts = new Dictionary<string, int>();

        public DeviceListener(string address, string dataDir, RequestLog log)
        {
            Address = address;
            DataDir = dataDir;
            _log = log;
            _listener.Prefixes.Add(address.StartsWith("https://") ? address + "/" : string.Format("http://{0}/", address));
        }

        public void Start()
        {
            _listener.Start();
            new Thread(Serve) { IsBackground = true }.Start();
            var start = new Call();
            var file = Find(start);
            if (file != null)
                RunActions(start, new Answer(file), file);
        }

        private void Serve()
        {
            while (_listener.IsListening)
            {
                var context = _listener.GetContext();
                ThreadPool.QueueUserWorkItem(_ => Handle(context));
            }
        }

        private void Handle(HttpListenerContext context)
        {
            var request = context.Request;
            var response = context.Response;
            string file = null, body;
            byte[] raw = null;
            Call call = null;
            try
            {
                call = new Call(request);
                file = Find(call);
                if (file == null)
                {
                    response.StatusCode = 404;
                    body = "No answer file for " + request.HttpMethod + " " + call.Path + " " + call.Name;
                }
                else
                {
                    var answer = new Answer(file);
                    response.StatusCode = answer.Status;
                    if (answer.Reason != null)
                        response.StatusDescription = answer.Reason;
                    response.ContentType = Answer.ContentType(answer.Body);
                    foreach (var header in answer.Headers.Where(h => !h.Key.StartsWith("Stub-", StringComparison.OrdinalIgnoreCase)))
                    {
                        if (header.Key.Equals("Content-Type", StringComparison.OrdinalIgnoreCase))
                            response.ContentType = header.Value;
                        else
                            response.Headers[header.Key] = header.Value;
                    }
                    body = answer.Body;
                    raw = answer.Raw;
                    RunActions(call, answer, file);
                }
            }
            catch (Exception e)
            {
                response.StatusCode = 500;
                body = e.ToString();
            }
            _log.Request(Address, request, call?.Body, response.StatusCode, file == null ? null : file.Substring(DataDir.Length).TrimStart('/', '\\'));
            var bytes = raw ?? Encoding.UTF8.GetBytes(body);
            response.ContentLength64 = bytes.Length;
            response.OutputStream.Write(bytes, 0, bytes.Length);
            response.Close();
        }

        /// <summary>
        /// The answer file of a call: METHOD/path itself when it is a file, else, in that folder,
        /// the file for the call's name (or "index") whose conditions hold (see README.md).
        /// </summary>
        public string Find(Call call)
        {
            var location = Path.Combine(DataDir, call.Method, call.Path.Trim('/'));
            if (File.Exists(location))
                return location;
            if (!Directory.Exists(location))
                return null;
            return (call.Name == null ? null : Select(location, call.Name, call)) ?? Select(location, "index", call);
        }

        private string Select(string folder, string name, Call call)
        {
            // <name>[@<param>=<value>]...[#<n>].<ext>
            var files = Directory.GetFiles(folder).Select(f =>
            {
                var spec = Path.GetFileNameWithoutExtension(f);
                var hash = spec.LastIndexOf('#');
                var group = hash < 0 ? spec : spec.Substring(0, hash);
                var parts = group.Split('@');
                return new
                {
                    File = f, Group = group, Name = parts[0], Conditions = parts.Skip(1).ToArray(),
                    Order = hash < 0 ? 0 : int.Parse(spec.Substring(hash + 1))
                };
            }).Where(f => f.Name == name && f.Conditions.All(c =>
            {
                var eq = c.IndexOf('=');
                return (call.Param(c.Substring(0, eq)) ?? "") == c.Substring(eq + 1);
            })).ToList();
            if (files.Count == 0)
                return null;
            var most = files.Max(f => f.Conditions.Length);
            var chosen = files.Where(f => f.Conditions.Length == most).ToList();
            var sequence = chosen.Where(f => f.Group == chosen[0].Group).OrderBy(f => f.Order).ToList();
            lock (_counts)
            {
                var key = Path.Combine(folder, sequence[0].Group);
                int count;
                _counts.TryGetValue(key, out count);
                _counts[key] = count + 1;
                return sequence[Math.Min(count, sequence.Count - 1)].File;
            }
        }

        /// <summary>
        /// Stub-Push: &lt;delay ms&gt; &lt;url&gt; &lt;body file&gt; - POSTs the file after the delay.
        /// Stub-Ftp: &lt;file&gt; &lt;ftp url&gt; &lt;user&gt; &lt;password&gt; - uploads the file before answering.
        /// Both take {param} from the request; files are relative to the answer file's folder.
        /// </summary>
        private void RunActions(Call call, Answer answer, string file)
        {
            var folder = Path.GetDirectoryName(file);
            foreach (var ftp in answer.Actions("Stub-Ftp").Select(a => call.Expand(a).Split((char[]) null, StringSplitOptions.RemoveEmptyEntries)))
            {
                var request = (FtpWebRequest) WebRequest.Create(ftp[1]);
                request.Method = WebRequestMethods.Ftp.UploadFile;
                request.Credentials = new NetworkCredential(ftp[2], ftp.Length > 3 ? ftp[3] : "");
                var data = File.ReadAllBytes(Path.Combine(folder, ftp[0]));
                using (var stream = request.GetRequestStream())
                    stream.Write(data, 0, data.Length);
                using (var ftpResponse = (FtpWebResponse) request.GetResponse())
                    _log.Line(Address, "FTP STOR " + ftp[1] + " " + ftp[0] + " -> " + ftpResponse.StatusDescription.Trim());
            }
            foreach (var push in answer.Actions("Stub-Push").Select(a => call.Expand(a).Split((char[]) null, 3, StringSplitOptions.RemoveEmptyEntries)))
            {
                new Thread(() =>
                {
                    Thread.Sleep(int.Parse(push[0]));
                    var result = "";
                    try
                    {
                        var body = File.ReadAllText(Path.Combine(folder, push[2].Trim()));
                        using (var client = new WebClient())
                        {
                            client.Headers[HttpRequestHeader.ContentType] = Answer.ContentType(body);
                            client.UploadString(push[1], body);
                        }
                        result = "200";
                    }
                    catch (Exception e)
                    {
                        result = e.Message;
                    }
                    _log.Line(Address, "PUSH " + push[1] + " " + push[2].Trim() + " -> " + result);
                }) { IsBackground = true }.Start();
            }
        }
    }

    /// <summary>
    /// The log file: each request with its headers and body, then the status and the answer file.
    /// </summary>
    public class RequestLog
    {
        private readonly string _file;

        public RequestLog(string file)
        {
            _file = file;
        }

        public void Request(string device, HttpListenerRequest request, string body, int status, string answerFile)
        {
            var text = new StringBuilder();
            text.AppendFormat("{0:yyyy-MM-dd HH:mm:ss.fff} {1} {2} {3} -> {4} {5}\n", DateTime.Now, device,
                request.HttpMethod, request.RawUrl, status, answerFile ?? "(no answer file)");
            foreach (var key in request.Headers.AllKeys)
                text.AppendFormat("{0}: {1}\n", key, request.Headers[key]);
            text.Append("\n").Append(body).Append("\n\n");
            Write(text.ToString());
        }

        public void Line(string device, string line)
        {
            Write(string.Format("{0:yyyy-MM-dd HH:mm:ss.fff} {1} {2}\n\n", DateTime.Now, device, line));
        }

        private void Write(string text)
        {
            lock (this)
                File.AppendAllText(_file, text);
        }
    }
}
