/*
 * Holds one interface's DNS settings as text and turns the name-server text into IP addresses. The
 * server string may separate addresses with spaces, commas or both, and GetIpAddresses picks a
 * split rule from the separators it finds before parsing each piece.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Runtime.Serialization;

namespace Belrabex.Utilities.DNS
{
	[DataContract]
	public class DnsInterface
	{
		private bool _dynamic;
		public bool Dynamic
		{
			get { return _dynamic; }
			set { _dynamic = value; }
		}

		public DnsInterface(string interfaceId, string nameServerString, string domainString, bool dynamic = false)
		{
			InterfaceId = interfaceId;
			NameServerString = nameServerString;
			DomainString = domainString;
			Dynamic = dynamic;
		}

		/// <summary>
		/// This overload leaves DomainString null.
		/// </summary>
		public DnsInterface(string interfaceId, string nameServerString, bool dynamic = false)
		{
			InterfaceId = interfaceId;
			NameServerString = nameServerString;
			Dynamic = dynamic;
		}

        private string _interfaceId;
		public string InterfaceId
		{
            get { return _interfaceId; } 
            set { _interfaceId = value; }
		}

        private string _nameServerString;
		public string NameServerString
		{
            get { return _nameServerString; }
            set { _nameServerString = value; }
		}

        private string _domainString;
		public string DomainString
		{
            get { return _domainString; }
            set { _domainString = value; }
		}

		public List<IPAddress> GetIpAddresses()
		{
			var result = new List<IPAddress>();

			if (!string.IsNullOrEmpty(this.NameServerString))
			{
				string[] splitServers = null;
				if (this.NameServerString.Contains(" "))
					splitServers = this.NameServerString.Split(new[] { ' ', ',' }, StringSplitOptions.RemoveEmptyEntries);
				else if (this.NameServerString.Contains(","))
					splitServers = this.NameServerString.Split(',');
				else
					splitServers = new[] { this.NameServerString };
				if (splitServers != null)
					result.AddRange(splitServers.Select(IPAddress.Parse));
			}
			
			// A null or empty NameServerString gives an empty list.
			return result;
		}

		public override string ToString()
		{
			return string.Format("InterfaceId: {0} NameServerString: {1} DomainString: {2}", InterfaceId, NameServerString, DomainString);
		}
	}

	public class DnsInterfaceList : List<DnsInterface>
	{
		
	}

 
}
