/*
 * Checks the DNS helpers. Tests cover server-list parsing in DnsInterface, order-insensitive
 * equality of DnsClientInfoBase, and how NetworkInterfaceHelper handles null input. The last two
 * assertions read the live machine: they enumerate its adapters and resolve localhost.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.NetworkInformation;
using Belrabex.Utilities.DNS;
using Xunit;

namespace Belrabex.Utilities.Tests
{
    public class DnsTests
    {
        private static readonly IPAddress First = IPAddress.Loopback;

        private static readonly IPAddress Second = IPAddress.Parse("127.0.0.2");

        [Fact]
        public void InterfacesClientInfoAndAdaptersDescribeTheDnsSetup()
        {
            // Server lists split on spaces or on commas, and a null list gives no addresses.
            Assert.Equal(new[] { First, Second }, new DnsInterface("{nic}", "127.0.0.1 127.0.0.2", "corp.example").GetIpAddresses());
            Assert.Equal(new[] { First, Second }, new DnsInterface("{nic}", "127.0.0.1,127.0.0.2").GetIpAddresses());
            Assert.Equal(new[] { First }, new DnsInterface("{nic}", "127.0.0.1", true).GetIpAddresses());
            Assert.Empty(new DnsInterface("{nic}", null).GetIpAddresses());
            // A host name in place of an IP address throws FormatException instead of being
            // resolved.
            Assert.Throws<FormatException>(() => new DnsInterface("{nic}", "dns.example").GetIpAddresses());

            // Equality ignores the server order and the timeout (one second against zero), but it
            // does depend on the suffix and on the number of entries.
            var info = new DnsClientInfoBase(new List<IPAddress> { First, Second }, "corp.example", TimeSpan.FromSeconds(1));
            var reordered = new DnsClientInfoBase(new List<IPAddress> { Second, First }, "corp.example", TimeSpan.Zero);
            Assert.Equal(info, reordered);
            // Hash codes must match too, so equal infos land in the same dictionary bucket.
            Assert.Equal(info.GetHashCode(), reordered.GetHashCode());
            Assert.NotEqual(info, new DnsClientInfoBase(new List<IPAddress> { First, Second }, "other.example", TimeSpan.Zero));
            // A duplicated address makes the lists unequal, so the comparison is not a plain set
            // comparison.
            Assert.NotEqual(info, new DnsClientInfoBase(new List<IPAddress> { First, First, Second }, "corp.example", TimeSpan.Zero));

            // A null interface gives an empty list, false and a fixed text with an operational
            // count of 0.
            Assert.Empty(NetworkInterfaceHelper.DnsServerList(null));
            Assert.False(NetworkInterfaceHelper.HasSecureDnsEnabled(null));
            Assert.Equal("Event Id: 1 Operational count: 0 : ", NetworkInterfaceHelper.CurrentDnsString(null));
            Assert.All(NetworkInterfaceHelper.NetworkInterfaces(), ni => Assert.NotEqual(NetworkInterfaceType.Loopback, ni.NetworkInterfaceType));

            // Needs a resolver that answers localhost within five seconds.
            Assert.True(DnsCacheHelper.CanDoDnsLookup(TimeSpan.FromSeconds(5), "localhost"));
        }
    }
}
