using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using Belrabex.Utilities.Storage;

namespace Belrabex.Utilities.DNS
{
    public class SecdnsRegistryStorage : Storage.BaseRegistryStorage
    {
        private static readonly log4net.ILog log = log4net.LogManager.GetLogger(typeof (SecdnsRegistryStorage));
        /// <summary>
        /// Both cached values are assigned together in UpdateCache, so they always come from the
        /// same registry read.
        /// </summary>
        private DnsClientInfoBase _cachedDnsClientInfo;
        private DateTime _cachedLastUpdated;
        private DateTime _lastCached;
        private readonly TimeSpan _maxCache;
        /// <summary>
        /// A null key makes the base class fall back to a wrapper over HKEY_LOCAL_MACHINE.
        /// </summary>
        public SecdnsRegistryStorage(TimeSpan maxCache, IRegistryKey key = null)
            : base(key)
        {
            _maxCache = maxCache;
        }

        public DateTime LastUpdated()
        {
            UpdateCache();
            return _cachedLastUpdated;
        }

        /// <summary>
        /// DNS information from registry
        /// Will throw an exception if it does not exist or is malformed
        /// </summary>
        public DnsClientInfoBase DnsClientInfo()
        {
            UpdateCache();
            return _cachedDnsClientInfo;
        }

        private void UpdateCache()
        {
            // _lastCached starts at DateTime.MinValue, so the first call always reads. With
            // maxCache of 30 s, a read at time t serves calls until t + 30 s.
            if (_lastCached.Add(_maxCache) > DateTime.UtcNow)
                return;

            _registryLocalMachine.UsingReadableSubkey(SecdnsInteraction.RegKeyPath + "\\" + SecdnsInteraction.ConstKeyDnsApiCache,
                key =>
                {
                    var namesField = key.GetValue(CommonHeimdalData.SecDNS.NameServersField);
                    var suffixField = key.GetValue(CommonHeimdalData.SecDNS.SuffixField);
                    var lastUpdated = key.GetValue(CommonHeimdalData.SecDNS.LastUpdatedField);
                    // The nameserver value must be non-empty, while the suffix only has to exist
                    // and may be an empty string.
                    if (namesField == null || string.IsNullOrEmpty(namesField.ToString()))
                        throw new NoSecdnsInfoFromService(CommonHeimdalData.SecDNS.NameServersField);

                    if (suffixField == null)
                        throw new NoSecdnsInfoFromService(CommonHeimdalData.SecDNS.SuffixField);

                    if (lastUpdated == null)
                        throw new NoSecdnsInfoFromService(CommonHeimdalData.SecDNS.LastUpdatedField);

                    // DateTime.Parse uses the current culture and throws FormatException if the
                    // stored text cannot be parsed.
                    _cachedLastUpdated = DateTime.Parse(lastUpdated.ToString());
                    _cachedDnsClientInfo = new DnsClientInfoBase(namesField.ToString().Split(',').Select(IPAddress.Parse).ToList(), suffixField.ToString(), CommonHeimdalData.SecDNS.SecdnsLookupTimeOut);

                },
                s =>
                {
                    log.WarnFormat("Storage {0} not available", SecdnsInteraction.RegKeyPath + "\\" + SecdnsInteraction.ConstKeyDnsApiCache);
                    throw new NoSecdnsInfoFromService();
                });
            // This is reached only if the read above did not throw, so a failed read leaves the
            // timestamp unchanged and the next call tries again.
            _lastCached = DateTime.UtcNow;
        }

        /// <summary>
        /// Returns the nameservers in the cache if it exists, else null
        /// </summary>
        public List<IPAddress> CachedNameservers(string id)
        {
            return _registryLocalMachine.UsingReadableSubkey(SecdnsInteraction.RegKeyPath + "\\" + SecdnsInteraction.ConstKeyDnsApiCache,
                key =>
                {
                    return key.UsingReadableSubkey(id,
                             nskey =>
                             {
                                 var nsValue = nskey.GetValue(CommonHeimdalData.SecDNS.NameServersField);
                                 // Only a non-empty string value is accepted; a value of any other
                                 // registry type yields null.
                                 if (nsValue == null || !(nsValue is string) || string.IsNullOrEmpty(nsValue.ToString()))
                                     return null;
                                 return RegistryFunctions.RegistryObject2NameServerList(nsValue);
                             },
                             s =>
                             {
                                 log.WarnFormat("Storage {0} not available ({1})", s, key);
                                 return null;
                             });
                },
                s =>
                {
                    log.WarnFormat("Storage {0} not available", s);
                    return null;

                });
        }
    }

    /// <summary>
    /// The message is the name of the missing field, and the parameterless form is thrown when the
    /// whole subkey is unavailable.
    /// </summary>
    public class NoSecdnsInfoFromService : Exception
    {
        public NoSecdnsInfoFromService(string field)
            : base(field)
        {
        }

        public NoSecdnsInfoFromService()
        {
        }
    }
}
