/*
 * Gathers facts about the local machine and its current user: the user name, machine and domain
 * names, host name and the addresses of active interfaces. IP global properties are captured once
 * in the constructor, while the other values are read again on each access. Failures in the user
 * lookup and in network queries are caught and returned as an empty string or null instead of
 * being thrown.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.NetworkInformation;
using System.Web;
using log4net;
using System.DirectoryServices.AccountManagement;


namespace Belrabex.Utilities
{
	public class MachineInfo
	{
		private static readonly ILog _logger = LogManager.GetLogger(typeof(MachineInfo));
        private readonly IPGlobalProperties _globalProperties;
		/// <summary>
		/// The sources are tried in this order, and the first that gives a non-blank name wins.
		/// </summary>
		private readonly List<Func<string>> _userFuncs = new List<Func<string>> { SystemFunctions.GetExplorerUser, SystemFunctions.GetLoggedUser, () => UserSession.LoggedOnName };


		public MachineInfo()
		{
			_globalProperties = IPGlobalProperties.GetIPGlobalProperties();
		}

		public string UserName
		{
			get
			{
				Func<string> getUser;
				try
				{
					// The chosen source is called once during the search and once more for the
					// return value, so a source whose value changes between the two calls can
					// still return blank.
					getUser = _userFuncs.FirstOrDefault(u => !string.IsNullOrWhiteSpace(u()));

					if (getUser == null)
					{
						_logger.Warn("No valid user methods available to retrieve username.");
						return String.Empty;
					}

					return getUser();
				}
				catch (Exception ex)
				{
					_logger.Warn("Unable to retrieve valid username.", ex);
					return String.Empty;
				}
			}
		}
		public string MachineName
		{
			get { return Environment.MachineName; }
		}
		public string UserDomainName
		{
			get { 
                return Environment.UserDomainName;
		}
        }

        public string DnsHostName
        {
            get
            {
                try
                {
                    return Dns.GetHostName();
                }
                catch
                {
                    // Failure gives null here, whereas UserName gives an empty string.
                    return null;
                }

            }
        }

        public List<String> DnsIpAddresses
        {
            get {
                try
                {
                    
                    // Only interfaces that are up and not loopback count; IPv6 link-local
                    // addresses are then dropped, but IPv4 and other IPv6 addresses are kept.
                    var list = NetworkInterface.GetAllNetworkInterfaces()
                                .Where(
                                    a => a.OperationalStatus == OperationalStatus.Up 
                                    && a.NetworkInterfaceType != NetworkInterfaceType.Loopback);
                    var ips = list.SelectMany(
                                    a => a.GetIPProperties().UnicastAddresses)
                                    .Where(a => !a.Address.IsIPv6LinkLocal);
                            
                    var ipTexts = ips.Select(a => a.Address.ToString()).ToList();
                    return ipTexts;
                }
                catch (Exception ex)
                {
                    // Any failure gives null rather than an empty list, so callers must handle
                    // both cases.
                    return null;
                }
            }

		}

		public string HostName
		{
			get { return _globalProperties.HostName; }
		}

		public string DomainName
		{
			get { return _globalProperties.DomainName; }
		}



	}
}
