using System;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.NetworkInformation;
using System.Xml.Linq;

namespace Sellano.Common
{
    /// <summary>
    /// The worker's local connection file: the server it reports to, its credentials there, the
    /// HTTP proxy to reach it through, and the MAC address the worker is known by.
    /// <para>
    /// The file is plain XML (UTF-8): a root element R2Config with one element per setting, each
    /// of which may be left out:
    /// <code>
    /// &lt;?xml version="1.0" encoding="utf-8"?&gt;
    /// &lt;R2Config&gt;
    ///   &lt;ServerUrl&gt;https://analytics.example.com&lt;/ServerUrl&gt;
    ///   &lt;ServerUsername&gt;collector&lt;/ServerUsername&gt;
    ///   &lt;ServerPassword&gt;secret&lt;/ServerPassword&gt;
    ///   &lt;ProxyServer&gt;proxy.example.com&lt;/ProxyServer&gt;
    ///   &lt;ProxyPort&gt;8080&lt;/ProxyPort&gt;
    ///   &lt;ProxyUsername&gt;proxyuser&lt;/ProxyUsername&gt;
    ///   &lt;ProxyPassword&gt;proxysecret&lt;/ProxyPassword&gt;
    ///   &lt;MacAddress&gt;00-15-5D-01-02-03&lt;/MacAddress&gt;
    /// &lt;/R2Config&gt;
    /// </code>
    /// ServerUrl is the base URL (the services lie under /vdp and /adr); the passwords are plain
    /// text; ProxyServer is a host name (none: the system's proxy settings), ProxyPort defaults
    /// to 80, no ProxyUsername means the proxy needs no login; without MacAddress the one of the
    /// first working network interface is used, and Save writes it so the worker keeps it.
    /// </para>
    /// </summary>
    public class R2Config
    {
        private const string RootElement = "R2Config";

        private readonly string _configFile;
        private string _macAddress;

        /// <summary>
        /// Reads the file when it exists; a missing file leaves every setting empty.
        /// </summary>
        public R2Config(string configFile)
        {
            _configFile = configFile;
            if (!HasFile())
            {
                return;
            }
            XElement root = XDocument.Load(configFile).Root;
            ServerUrl = Read(root, "ServerUrl");
            ServerUsername = Read(root, "ServerUsername");
            ServerPassword = Read(root, "ServerPassword");
            ProxyServer = Read(root, "ProxyServer");
            ProxyPort = Read(root, "ProxyPort");
            ProxyUsername = Read(root, "ProxyUsername");
            ProxyPassword = Read(root, "ProxyPassword");
            _macAddress = Read(root, "MacAddress");
        }

        public string ServerUrl { get; set; }

        public string ServerUsername { get; set; }

        public string ServerPassword { get; set; }

        /// <summary>
        /// Host name of the HTTP proxy; null or empty for none.
        /// </summary>
        public string ProxyServer { get; set; }

        public string ProxyPort { get; set; }

        public string ProxyUsername { get; set; }

        public string ProxyPassword { get; set; }

        /// <summary>
        /// The one in the file, or else that of the first operational network interface other
        /// than loopback (hex pairs joined by '-'); null when there is none.
        /// </summary>
        public string MacAddress
        {
            get { return _macAddress ?? (_macAddress = FindMacAddress()); }
        }

        public bool HasFile()
        {
            return File.Exists(_configFile);
        }

        /// <summary>
        /// Writes the settings to the file (creating its folder); empty settings are left out.
        /// </summary>
        public void Save()
        {
            var root = new XElement(RootElement);
            Write(root, "ServerUrl", ServerUrl);
            Write(root, "ServerUsername", ServerUsername);
            Write(root, "ServerPassword", ServerPassword);
            Write(root, "ProxyServer", ProxyServer);
            Write(root, "ProxyPort", ProxyPort);
            Write(root, "ProxyUsername", ProxyUsername);
            Write(root, "ProxyPassword", ProxyPassword);
            Write(root, "MacAddress", MacAddress);
            string folder = Path.GetDirectoryName(Path.GetFullPath(_configFile));
            Directory.CreateDirectory(folder);
            new XDocument(new XDeclaration("1.0", "utf-8", null), root).Save(_configFile);
        }

        /// <summary>
        /// Makes the proxy of this file the one of every web request of the process
        /// (WebRequest.DefaultWebProxy), with its credentials and the bypass list of ProxyUtility.
        /// Without a proxy server the system's proxy settings are used.
        /// </summary>
        public void ApplyProxySettings()
        {
            if (string.IsNullOrEmpty(ProxyServer))
            {
                WebRequest.DefaultWebProxy = WebRequest.GetSystemWebProxy();
                return;
            }
            var proxy = string.IsNullOrEmpty(ProxyPort) ? new WebProxy(ProxyServer) : new WebProxy(ProxyServer, int.Parse(ProxyPort));
            proxy.BypassList = ProxyUtility.BypassList;
            if (!string.IsNullOrEmpty(ProxyUsername))
            {
                proxy.Credentials = new NetworkCredential(ProxyUsername, ProxyPassword);
            }
            WebRequest.DefaultWebProxy = proxy;
        }

        public void UnsetProxy()
        {
            ProxyServer = null;
            ProxyPort = null;
        }

        public void UnsetProxyAuthentication()
        {
            ProxyUsername = null;
            ProxyPassword = null;
        }

        private static string Read(XElement root, string name)
        {
            XElement element = root.Element(name);
            return element == null ? null : element.Value;
        }

        private static void Write(XElement root, string name, string value)
        {
            if (!string.IsNullOrEmpty(value))
            {
                root.Add(new XElement(name, value));
            }
        }

        private static string FindMacAddress()
        {
            NetworkInterface nic = NetworkInterface.GetAllNetworkInterfaces().FirstOrDefault(n =>
                n.OperationalStatus == OperationalStatus.Up
                && n.NetworkInterfaceType != NetworkInterfaceType.Loopback
                && n.GetPhysicalAddress().GetAddressBytes().Length > 0);
            if (nic == null)
            {
                return null;
            }
            return string.Join("-", nic.GetPhysicalAddress().GetAddressBytes().Select(b => b.ToString("X2")));
        }
    }
}
