namespace Belrabex.Utilities.DNS
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.Net;
    using System.Net.NetworkInformation;
    using System.Net.Sockets;


    public class NetworkInterfaceHelper
    {
        public static List<IPAddress> DnsServerList(NetworkInterface ni)
        {
            if (ni == null)
            {
                // A null interface yields an empty list, so the count is 0 and HasSecureDnsEnabled
                // returns false.
                return new List<IPAddress>();
            }

            // Only IPv4 servers are kept. IPv6 resolvers never appear in the list or in its count.
            return ni.GetIPProperties().DnsAddresses.Where(a => a.AddressFamily.Equals(AddressFamily.InterNetwork)).ToList();
        }

        /// <summary>
        /// Construct a string describing the DNS configuration of the interface
        /// </summary>
        /// <returns>A string returning the IP address list</returns>
        public static string CurrentDnsString(NetworkInterface ni)
        {
            List<IPAddress> currentDns = NetworkInterfaceHelper.DnsServerList(ni);

            return "Event Id: 1 Operational count: " + currentDns.Count() + " : " + String.Join(",", currentDns);
        }

        /// <summary>
        /// Function that checks the Network Interface IP Address information
        /// to see if it is pointing only to the secure DNS bind address
        /// </summary>
        /// <param name="first">Network interface card we want to examine</param>
        /// <returns>true if the only DNS server is the secure DNS bind address</returns>
        public static bool HasSecureDnsEnabled(NetworkInterface first)
        {
            List<IPAddress> activeDnsAddresses = NetworkInterfaceHelper.DnsServerList(first);

            // Exactly one IPv4 server must be configured, and it must equal the bind address. IPv6
            // entries are filtered out first, so they do not affect the result.
            return activeDnsAddresses.Count == 1 && activeDnsAddresses[0].Equals(CommonHeimdalData.SecDNS.BindAddress);
        }

        public static bool IsIpv6TunnelInterface(NetworkInterface ni)
        {
            if (ni.NetworkInterfaceType == NetworkInterfaceType.Tunnel)
            {
                IPInterfaceProperties ipProperties = ni.GetIPProperties();
                if (ipProperties != null)
                {
                    var gateways = ipProperties.GatewayAddresses;
                    // All returns true on an empty sequence, so a tunnel with no gateways and no
                    // unicast addresses still counts as IPv6-only.
                    if (gateways.All(a => a.Address.AddressFamily.Equals(AddressFamily.InterNetworkV6)))
                    {
                        return ipProperties.UnicastAddresses.All(a => a.Address.AddressFamily.Equals(AddressFamily.InterNetworkV6));
                    }
                }
            }

            return false;
        }

        public static IEnumerable<NetworkInterface> NetworkInterfaces()
        {
            var networkInterfaceArray = NetworkInterface.GetAllNetworkInterfaces();

            // The interface list is fetched now, but the filter is deferred until enumeration, and
            // it is re-run on each enumeration.
            return networkInterfaceArray.Where(a => a.OperationalStatus == OperationalStatus.Up
                                                    && a.NetworkInterfaceType != NetworkInterfaceType.Loopback
                                                    && !NetworkInterfaceHelper.IsIpv6TunnelInterface(a));
        }
    }
}
