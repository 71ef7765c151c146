// Stands in for the collector's back-end server: the four SOAP services that ServiceWrapper calls
// (data collector, document receiver, real-time receiver, room service). It answers from a data
// folder and writes everything it receives into an output folder (see README.md).
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Text;
using System.Threading;
using System.Xml;
using System.Xml.Serialization;

namespace BackendServer
{
    internal static class Program
    {
        private static int Main(string[] args)
        {
            if (args.Length != 3)
            {
                Console.Error.WriteLine("usage: BackendServer.exe <port> <data dir> <output dir>");
                return 1;
            }

            var server = new SoapServer(int.Parse(args[0]), new BackendService(args[1], args[2]));
            server.Start();
            Console.WriteLine("Back-end server stand-in listening on http://127.0.0.1:{0}/", args[0]);
            Thread.Sleep(Timeout.Infinite);
            return 0;
        }
    }

    /// <summary>
    /// A SOAP call that the service refuses; the message becomes the fault string.
    /// </summary>
    public class SoapFault : Exception
    {
        public SoapFault(string message) : base(message)
        {
        }
    }

    /// <summary>
    /// Document/literal SOAP 1.1 over HttpListener: the body's first element names the operation,
    /// its unqualified children are the parameters, and the answer is one or more unqualified
    /// "return" elements inside "operationResponse".
    /// </summary>
    public class SoapServer
    {
        private const string SoapNs = "http://schemas.xmlsoap.org/soap/envelope/";
        private readonly HttpListener _listener = new HttpListener();
        private readonly BackendService _service;
        private static readonly Dictionary<string, XmlSerializer> Serializers = new Dictionary<string, XmlSerializer>();

        public SoapServer(int port, BackendService service)
        {
            _service = service;
            _listener.Prefixes.Add(string.Format("http://127.0.0.1:{0}/", port));
        }

        public void Start()
        {
            _listener.Start();
            new Thread(Serve) { IsBackground = true }.Start();
        }

        private void Serve()
        {
            while (_listener.IsListening)
            {
                HttpListenerContext context;
                try
                {
                    context = _listener.GetContext();
                }
                catch (Exception)
                {
                    return;
                }
                Handle(context);
            }
        }

        private void Handle(HttpListenerContext context)
        {
            string operation = null;
            try
            {
                if (context.Request.HttpMethod != "POST")
                {
                    Answer(context, 405, "Only SOAP POST requests are served");
                    return;
                }
                var request = new XmlDocument();
                request.Load(context.Request.InputStream);
                var body = (XmlElement)request.GetElementsByTagName("Body", SoapNs)[0];
                XmlElement call = null;
                foreach (XmlNode node in body.ChildNodes)
                {
                    if (node is XmlElement)
                    {
                        call = (XmlElement)node;
                        break;
                    }
                }
                // The operation is taken only from the local name of the Body's first child
                // element, and the SOAPAction HTTP header that SOAP 1.1 clients send is never
                // read, so a request is served whatever action it names.
                operation = call.LocalName;
                object result;
                lock (_service)
                {
                    result = _service.Call(context.Request.Url.AbsolutePath, operation, call);
                }
                Console.WriteLine("{0:HH:mm:ss} {1} ok", DateTime.Now, operation);
                Answer(context, 200, Envelope(w => WriteResponse(w, operation, result)));
            }
            catch (Exception e)
            {
                string message = e is SoapFault ? e.Message : e.ToString();
                Console.WriteLine("{0:HH:mm:ss} {1} fault: {2}", DateTime.Now, operation, message);
                Answer(context, 500, Envelope(w =>
                {
                    w.WriteStartElement("soap", "Fault", SoapNs);
                    // Every fault carries the faultcode soap:Server, even a refused login or an
                    // unknown operation. SOAP 1.1 also defines soap:Client for faults caused by
                    // the request itself.
                    w.WriteElementString("faultcode", "soap:Server");
                    w.WriteElementString("faultstring", message);
                    w.WriteEndElement();
                }));
            }
        }

        private static void WriteResponse(XmlWriter w, string operation, object result)
        {
            w.WriteStartElement("ns2", operation + "Response", BackendService.Namespace);
            var items = result as Array;
            if (result is byte[] || items == null)
            {
                items = result == null ? new object[0] : new[] { result };
            }
            foreach (var item in items)
            {
                if (item is string || item.GetType().IsPrimitive)
                {
                    w.WriteStartElement("return", "");
                    w.WriteString(Convert.ToString(item, System.Globalization.CultureInfo.InvariantCulture));
                    w.WriteEndElement();
                }
                else
                {
                    Write(w, "return", item);
                }
            }
            w.WriteEndElement();
        }

        private static string Envelope(Action<XmlWriter> writeBody)
        {
            var text = new StringBuilder();
            using (var w = XmlWriter.Create(text, new XmlWriterSettings { OmitXmlDeclaration = true }))
            {
                w.WriteStartElement("soap", "Envelope", SoapNs);
                w.WriteStartElement("soap", "Body", SoapNs);
                writeBody(w);
                w.WriteEndElement();
                w.WriteEndElement();
            }
            return text.ToString();
        }

        private static void Answer(HttpListenerContext context, int status, string text)
        {
            byte[] bytes = Encoding.UTF8.GetBytes(text);
            context.Response.StatusCode = status;
            context.Response.ContentType = "text/xml; charset=utf-8";
            context.Response.ContentLength64 = bytes.Length;
            context.Response.OutputStream.Write(bytes, 0, bytes.Length);
            context.Response.Close();
        }

        private static XmlSerializer SerializerFor(Type type, string elementName)
        {
            string key = type.FullName + "/" + elementName;
            lock (Serializers)
            {
                XmlSerializer serializer;
                if (!Serializers.TryGetValue(key, out serializer))
                {
                    serializer = new XmlSerializer(type, new XmlRootAttribute(elementName) { Namespace = "" });
                    Serializers[key] = serializer;
                }
                return serializer;
            }
        }

        /// <summary>
        /// Reads an unqualified element in the proxies' serialization.
        /// </summary>
        public static T Read<T>(XmlElement element)
        {
            return (T)SerializerFor(typeof(T), element.LocalName).Deserialize(new XmlNodeReader(element));
        }

        /// <summary>
        /// Reads every child element of the parent with the given name (all of them when name is
        /// null).
        /// </summary>
        public static T[] ReadAll<T>(XmlElement parent, string name)
        {
            var items = new List<T>();
            foreach (XmlNode node in parent.ChildNodes)
            {
                if (node is XmlElement && (name == null || node.LocalName == name))
                {
                    items.Add(Read<T>((XmlElement)node));
                }
            }
            return items.ToArray();
        }

        /// <summary>
        /// Writes the object as an unqualified element in the proxies' serialization.
        /// </summary>
        public static void Write(XmlWriter w, string elementName, object item)
        {
            var namespaces = new XmlSerializerNamespaces();
            namespaces.Add("", "");
            SerializerFor(item.GetType(), elementName).Serialize(w, item, namespaces);
        }
    }
}
