using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Reflection;
using log4net.Core;

namespace Belrabex.Utilities.Storage
{
    public class BaseRegistryStorage
    {
        protected readonly IRegistryKey _registryLocalMachine;
        private static readonly log4net.ILog log = log4net.LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);
        public BaseRegistryStorage(IRegistryKey reg=null)
        {
            // Without an injected key the real HKLM hive is wrapped; passing an IRegistryKey lets
            // callers substitute another source.
            _registryLocalMachine = reg ?? new RegistryWrapper(Microsoft.Win32.Registry.LocalMachine);
        }

        /// <summary>
        /// Does the system use the secure DNS option?
        /// </summary>
        /// <returns>True if the DnsBindAddress key is set to the only IP</returns>
        public bool HasSecureDnsEnabled(string id)
        {
            var result = _registryLocalMachine.UsingReadableSubkey(CommonHeimdalData.SecDNS.InterfacePath,
                key => key.UsingReadableSubkey<List<IPAddress>>(id, ikey =>
                    RegistryFunctions.RegistryObject2NameServerList(ikey.GetValue("DnsBindAddress")),
                    s => new List<IPAddress>()),
                s => new List<IPAddress>());
            // A missing Interfaces or interface key yields an empty list, so false. Exactly one bind
            // address equal to the secure one is required; a second address makes this false.
            return result.Count == 1 && result[0].Equals(CommonHeimdalData.SecDNS.BindAddress);
        }

        /// <summary>
        /// Does the system use DNS provided by DHCP?
        /// </summary>
        public bool HasDnsViaDhcp(string id)
        {
            return _registryLocalMachine.UsingReadableSubkey(CommonHeimdalData.SecDNS.InterfacePath + @"\" + id,
                key =>
                {
                    var nsServer = key.GetValue("NameServer");
                    var dhcpNsServer = key.GetValue("DhcpNameServer");
                    // True only if NameServer holds non-whitespace text and DhcpNameServer is
                    // absent or empty. A whitespace-only DhcpNameServer counts as set.
                    return nsServer != null && !string.IsNullOrWhiteSpace(nsServer.ToString()) && (dhcpNsServer == null || string.IsNullOrEmpty(dhcpNsServer.ToString()));
                },
                s => false);
        }

        /// <summary>
        /// Return configured nameservers from DHCP through "NameServer"-key in the registry for an interface
        /// </summary>
        public IEnumerable<IPAddress> DhcpNameservers(string id)
        {
            return _registryLocalMachine.UsingReadableSubkey(CommonHeimdalData.SecDNS.InterfacePath + @"\" + id,
                key =>
                {
                    var nsServer = key.GetValue("NameServer");
                   
                    if (nsServer != null)
                        return RegistryFunctions.RegistryObject2NameServerList(nsServer);

                    // A missing value or key yields null, not an empty list, and is logged at
                    // Debug.
                    return NoResultandLog<IEnumerable<IPAddress>>(CommonHeimdalData.SecDNS.InterfacePath + @"\" + key.Name +" - No NameServer?", null);
                },
                s => NoResultandLog<IEnumerable<IPAddress>>(CommonHeimdalData.SecDNS.InterfacePath + @"\" + s + " missing", null));
        }

        /// <summary>
        /// Logs m at the given level, Debug when none is given, and returns def unchanged.
        /// </summary>
        private T NoResultandLog<T>(string m, T def, Level level = null)
        {
            if (level == null) level = Level.Debug;
            log.Logger.Log(typeof(BaseRegistryStorage), level, m, null);
            return def;
        }

        /// <summary>
        /// Read the debug flags
        /// </summary>
        public Dictionary<string, bool> GetDebugFlags()
        {
            return _registryLocalMachine.UsingReadableSubkey(SecdnsInteraction.RegKeyPath + "DebugFlags", 
                key =>
                {
                    var retval = new Dictionary<string, bool>();
                    var names = key.GetValueNames();
                    bool val;
                    foreach (var s in names)
                    {
                        var o = key.GetValue(s);
                        // Only text that bool.TryParse accepts is kept; a DWORD 1 reads as "1" and
                        // is skipped.
                        if (bool.TryParse(o.ToString(), out val))
                        {
                            retval[s] = val;
                        }

                    }
                    return retval;
                },
                s =>
                {
                    // A missing DebugFlags key gives an empty map rather than an error.
                    return new Dictionary<string, bool>();
                });
        }
    }
}
