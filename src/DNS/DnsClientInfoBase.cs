/*
 * Holds a DNS server list, a suffix and a query timeout, and gives them value equality in which
 * server order does not matter. Equals and GetHashCode each sort a copy of the server list by the
 * text of each address before comparing or hashing, so objects that are equal also hash alike. The
 * timeout takes part in neither.
 */
using System.Collections.Generic;
using System.Linq;
using System.Net;

namespace Belrabex.Utilities.DNS
{
	public class DnsClientInfoBase
	{
		/// <summary>
		/// The list given to the constructor is stored as is, so later changes the caller makes to
		/// it show through DNSServers and change equality and hashing.
		/// </summary>
		private readonly List<IPAddress> _dnsServerAddress;
		private string _suffix;
		protected System.TimeSpan _queryTimeOut;


		public DnsClientInfoBase(List<IPAddress> dnsServers, string suffix, System.TimeSpan queryTimeout)
		{
			_dnsServerAddress = dnsServers;
			Suffix = suffix;
            _queryTimeOut = queryTimeout;
		}

		public string Suffix
		{
			get
			{
				return _suffix;
			}
			set
			{
				_suffix = value;
			}
		}


		public List<IPAddress> DNSServers
		{
			get { return _dnsServerAddress; }
		}


		public override bool Equals(object obj)
		{
			if (obj != null && obj is DnsClientInfoBase)
			{
				var iface = (DnsClientInfoBase) obj;
                var dnsComparison = iface.DNSServers.ToList();
                dnsComparison.Sort((a, b) => a.ToString().CompareTo(b.ToString()));

                var ipComparison = this.DNSServers.ToList();
                ipComparison.Sort((a, b) => a.ToString().CompareTo(b.ToString()));

                return dnsComparison.SequenceEqual(ipComparison) &&iface.Suffix == this.Suffix;
			}

			return false;
		}


		public override int GetHashCode()
		{
			
			var ipList = this.DNSServers.ToList();
			ipList.Sort((a, b) => a.ToString().CompareTo(b.ToString()));

            
			// Folds the sorted address hashes in order; with hashes h1 and h2 the result is
			// (17*31+h1)*31+h2.
			var result = ipList.Aggregate(17, (a, b) => a * 31 + b.GetHashCode());
			// A null Suffix, which Equals accepts, hashes as 0.
			result = result * 31 + (this.Suffix == null ? 0 : this.Suffix.GetHashCode());
			return result;
		}

		public override string ToString()
		{
			return string.Concat("DNSServers: [", string.Join(",", DNSServers), "] Suffix:", this.Suffix, " HashCode:", GetHashCode(), ";");
		}

	}
}
