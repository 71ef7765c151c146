using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.NetworkInformation;
using System.Net.Sockets;

namespace Sellano.Common
{
    /// <summary>
    /// Addresses of this host.
    /// </summary>
    public static class NetworkUtil
    {
        /// <summary>
        /// The IPv4 address others reach this host at: that of the first operational interface
        /// other than loopback, preferring one with a default gateway; "127.0.0.1" when there is none.
        /// </summary>
        public static string GetDefaultIPAddress()
        {
            var candidates = new List<Tuple<IPAddress, bool>>();
            foreach (NetworkInterface nic in NetworkInterface.GetAllNetworkInterfaces())
            {
                if (nic.OperationalStatus != OperationalStatus.Up || nic.NetworkInterfaceType == NetworkInterfaceType.Loopback)
                {
                    continue;
                }
                IPInterfaceProperties properties = nic.GetIPProperties();
                bool hasGateway = properties.GatewayAddresses.Any(g => g.Address.AddressFamily == AddressFamily.InterNetwork && !g.Address.Equals(IPAddress.Any));
                foreach (UnicastIPAddressInformation unicast in properties.UnicastAddresses)
                {
                    if (unicast.Address.AddressFamily == AddressFamily.InterNetwork && !IPAddress.IsLoopback(unicast.Address))
                    {
                        candidates.Add(Tuple.Create(unicast.Address, hasGateway));
                    }
                }
            }
            Tuple<IPAddress, bool> best = candidates.FirstOrDefault(c => c.Item2) ?? candidates.FirstOrDefault();
            return best == null ? IPAddress.Loopback.ToString() : best.Item1.ToString();
        }

        /// <summary>
        /// Whether the address (or host name) is one of this host's own addresses, loopback included.
        /// </summary>
        public static bool IsHostAddress(string address)
        {
            IPAddress[] addresses;
            IPAddress parsed;
            if (IPAddress.TryParse(address, out parsed))
            {
                addresses = new[] { parsed };
            }
            else
            {
                try
                {
                    addresses = Dns.GetHostAddresses(address);
                }
                catch (Exception)
                {
                    return false;
                }
            }
            var own = new HashSet<IPAddress>(NetworkInterface.GetAllNetworkInterfaces()
                .SelectMany(n => n.GetIPProperties().UnicastAddresses).Select(u => u.Address));
            return addresses.Any(a => IPAddress.IsLoopback(a) || own.Contains(a));
        }
    }
}
