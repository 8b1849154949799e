/*
 * Exercises registry lookups, registration helpers and the registry-backed storage classes against
 * throwaway keys, which TestRegistryKey creates under a GUID path and deletes on dispose. Lookup
 * paths are a hive prefix (HKLM, HKEY_LOCAL_MACHINE or HKCR) followed by the test key's Path, so
 * the functions under test must resolve both short and long hive names. The storage tests pass
 * registry.Wrapper, so each storage class reads its paths relative to the test key as if it were
 * the root. The name-server text helpers are checked separately for round trips and for tolerance
 * of untidy input.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using Belrabex.Utilities.Configuration;
using Belrabex.Utilities.DNS;
using Belrabex.Utilities.Storage;
using Microsoft.Win32;
using Xunit;

namespace Belrabex.Utilities.Tests
{
    public class RegistryTests
    {
        /// <summary>
        /// Passing true selects the overload that also reports named regex captures and the matched
        /// key path. The tests show that with true, "pro" no longer matches stored "Pro", while
        /// with false it does.
        /// </summary>
        private static bool Check(string path, string value, out Dictionary<string, string> named, out string location) =>
            RegistryFunctions.CheckRegistry(path, value, true, out named, out location);

        [Fact]
        public void RegistryValuesAreMatchedAndRegistered()
        {
            // The key is created under LocalMachine so that the HKLM-prefixed paths below resolve
            // to it.
            using (var registry = new TestRegistryKey(Registry.LocalMachine))
            {
                using (var app = registry.Key.CreateSubKey(@"Apps\Viewer2"))
                {
                    // The data is stored with surrounding spaces, yet "2.1" is expected to match,
                    // so the stored data is compared after trimming.
                    app.SetValue("Version", " 2.1 ");
                    // The value name is the patch identifier. The patch check takes a path without
                    // a hive prefix and is expected to find KB123 and not KB999.
                    app.SetValue("KB123", 1);
                }

                // The trailing backslash lets each check append just a value name.
                var path = @"HKLM\" + registry.Path + @"\Apps\Viewer2\";
                Assert.True(RegistryFunctions.CheckRegistry(path + "Version", "2.1"));
                Assert.True(RegistryFunctions.CheckRegistryForMSPatch(registry.Path + @"\Apps\Viewer2", "KB123"));
                Assert.False(RegistryFunctions.CheckRegistryForMSPatch(registry.Path + @"\Apps\Viewer2", "KB999"));

                Dictionary<string, string> named;
                string location;
                // The long hive name is accepted as well. The reported location is the key path,
                // without the value name.
                Assert.True(Check(@"HKEY_LOCAL_MACHINE\" + registry.Path + @"\Apps\Viewer2\Version", "2.1", out named, out location));
                Assert.EndsWith(@"Apps\Viewer2", location, StringComparison.OrdinalIgnoreCase);

                // A GUID in the name keeps the test from colliding with existing class
                // registrations, and the finally block removes both keys.
                var protocol = "belrabex-test-" + Guid.NewGuid().ToString("N");
                try
                {
                    RegistryFunctions.RegisterProtocol(protocol, "URL:Test", "/opt/app", "/opt/app \"%1\"");
                    RegistryFunctions.RegisterExtension("." + protocol, "Test file", "/opt/app", "/opt/app \"%1\"");
                    // After registration, the protocol key carries a "URL Protocol" value, and its
                    // DefaultIcon key's unnamed value (addressed by the trailing backslash)
                    // matches any data.
                    Assert.True(RegistryFunctions.CheckRegistry(@"HKCR\" + protocol + @"\URL Protocol", ".*"));
                    Assert.True(RegistryFunctions.CheckRegistry(@"HKCR\" + protocol + @"\DefaultIcon\", ".*"));
                    // Extension registration stores the command as the default value of the
                    // extension's Shell\Open\Command key.
                    Assert.Equal("/opt/app \"%1\"", Registry.ClassesRoot.OpenSubKey("." + protocol + @"\Shell\Open\Command").GetValue(""));
                }
                finally
                {
                    // With false, DeleteSubKeyTree does not throw when the key is absent, so
                    // cleanup still runs if registration failed partway.
                    Registry.ClassesRoot.DeleteSubKeyTree(protocol, false);
                    Registry.ClassesRoot.DeleteSubKeyTree("." + protocol, false);
                }
            }

            // These conversions are pure string work and need no registry key.
            var servers = new List<IPAddress> { IPAddress.Loopback, IPAddress.Parse("127.0.0.2") };
            var text = RegistryFunctions.NameServers2RegistryObject(servers);
            // Servers are written separated by single spaces, in list order.
            Assert.Equal("127.0.0.1 127.0.0.2", text);
            Assert.Equal(servers, RegistryFunctions.RegistryObject2NameServerList(text));
            // Commas with or without spaces are accepted, unparsable entries are dropped and the
            // order is kept.
            Assert.Equal(servers, RegistryFunctions.RegistryObject2NameServerList("127.0.0.1, nonsense,127.0.0.2"));
            // Null input yields an empty list rather than null.
            Assert.Empty(RegistryFunctions.RegistryObject2NameServerList(null));
            Assert.Equal(string.Empty, RegistryFunctions.NameServers2RegistryObject(new List<IPAddress>()));
        }

        [Fact]
        public void CheckRegistryMatchesValuesWildcardsAndMissingKeys()
        {
            using (var registry = new TestRegistryKey(Registry.LocalMachine))
            {
                using (var key = registry.Key.CreateSubKey("Product"))
                {
                    key.SetValue("Edition", "Pro");
                    key.SetValue("Channel", "stable");
                }

                var path = @"HKLM\" + registry.Path + @"\Product\";
                // A leading space and different case still match under the default comparison.
                Assert.True(RegistryFunctions.CheckRegistry(path + "Edition", " pro"));
                Assert.False(RegistryFunctions.CheckRegistry(path + "Edition", "Free"));
                Assert.True(RegistryFunctions.CheckRegistry(path + "Edition", ".*"));
                // Even the match-anything pattern fails when the value does not exist, so a
                // pattern is only tested against data that is present.
                Assert.False(RegistryFunctions.CheckRegistry(path + "Missing", ".*"));
                // "*" as the value name tests every value of the key. It succeeds when any value
                // matches, here "stable", regardless of case.
                Assert.True(RegistryFunctions.CheckRegistry(path + "*", "STABLE"));
                Assert.False(RegistryFunctions.CheckRegistry(path + "*", "beta"));
                // With an empty value name, the match-anything pattern is expected to succeed on
                // an existing key that has no default value set, while a concrete pattern fails.
                Assert.True(RegistryFunctions.CheckRegistry(path, ".*"));
                Assert.False(RegistryFunctions.CheckRegistry(path, "Pro"));
                // A missing key, an unknown hive prefix and a bare hive with no subpath each give
                // false rather than an exception.
                Assert.False(RegistryFunctions.CheckRegistry(@"HKLM\" + registry.Path + @"\Missing\Edition", ".*"));
                Assert.False(RegistryFunctions.CheckRegistry(@"HKXX\" + registry.Path + @"\Product\Edition", ".*"));
                Assert.False(RegistryFunctions.CheckRegistry("HKLM", ".*"));

                Dictionary<string, string> named;
                string location;
                Assert.False(Check(@"HKLM\" + registry.Path + @"\Missing\Edition", ".*", out named, out location));
                Assert.False(Check(@"HKLM\" + registry.Path + @"\Product\Edition", "pro", out named, out location));
                Assert.True(RegistryFunctions.CheckRegistry(@"HKLM\" + registry.Path + @"\Product\Edition", "pro", false, out named, out location));
            }
        }

        [Fact]
        public void RegexTagsReportWhatTheyMatched()
        {
            using (var registry = new TestRegistryKey(Registry.LocalMachine))
            {
                using (var key = registry.Key.CreateSubKey(@"Apps\Viewer12"))
                {
                    key.SetValue("Version7", "7.0");
                }

                registry.Key.CreateSubKey(@"Apps\Editor3").Dispose();
                Dictionary<string, string> named;
                string location;
                // The tag pair names a capture ("Product") and is followed by a regex. That path
                // segment is then matched against subkey names, so Viewer12 qualifies and Editor3
                // does not.
                var keyTag = RegexTags.NamedRegexRegistryData_OpenTag + "Product" + RegexTags.NamedRegexRegistryData_CloseTag + "^Viewer[0-9]+$";
                // The value tag does the same for value names: ^Version[0-9]$ accepts Version7.
                var valueTag = RegexTags.NamedRegexValue_OpenTag + "Value" + RegexTags.NamedRegexValue_CloseTag + "^Version[0-9]$";
                var path = @"HKLM\" + registry.Path + @"\Apps\" + keyTag + @"\";

                Assert.True(Check(path + valueTag, ".*", out named, out location));
                // Mono's registry keeps key names in lower case.
                Assert.Equal("Viewer12", named["Product"], StringComparer.OrdinalIgnoreCase);
                Assert.Equal("Version7", named["Value"]);
                // The location is the concrete key that matched, not the tagged pattern.
                Assert.EndsWith(@"Apps\Viewer12", location, StringComparison.OrdinalIgnoreCase);

                // A data tag prefixed to the pattern captures the data, and the rest of the
                // pattern must still match "7.0".
                var dataTag = RegexTags.NamedRegexData_OpenTag + "Release" + RegexTags.NamedRegexData_CloseTag;
                Assert.True(Check(path + valueTag, dataTag + @"^7\.", out named, out location));
                Assert.False(Check(path + valueTag, dataTag + @"^8\.", out named, out location));

                // A plain value name after a regex key segment works as well.
                Assert.True(Check(path + "Version7", "7.0", out named, out location));
                Assert.False(Check(path + "Version7", "8.0", out named, out location));
                var noMatch = RegexTags.NamedRegexRegistryData_OpenTag + "Product" + RegexTags.NamedRegexRegistryData_CloseTag + "^Player[0-9]+$";
                // No subkey matches ^Player[0-9]+$, so the check fails. The named dictionary comes
                // back empty, carrying nothing over from earlier calls.
                Assert.False(Check(@"HKLM\" + registry.Path + @"\Apps\" + noMatch + @"\Version7", ".*", out named, out location));
                Assert.Empty(named);
            }
        }

        [Fact]
        public void DeleteInstallawareRegKeyRemovesTheRestartValue()
        {
            // This is the fixed path under the current user that the delete function works on. The
            // test plants the restart value there.
            const string path = @"Software\zenlelix\Class\Heimdal\Installaware";
            // The test records whether the top key existed before, so cleanup deletes it only if
            // the test created it.
            var existed = Registry.CurrentUser.OpenSubKey(@"Software\zenlelix") != null;
            try
            {
                using (var key = Registry.CurrentUser.CreateSubKey(path))
                {
                    key.SetValue("ReStart_After_Install", "1");
                }

                // The first call removes the value and returns true. The second finds nothing to
                // delete and returns false.
                Assert.True(RegistryFunctions.DeleteInstallawareRegKey());
                Assert.False(RegistryFunctions.DeleteInstallawareRegKey());
            }
            finally
            {
                if (!existed)
                {
                    Registry.CurrentUser.DeleteSubKeyTree(@"Software\zenlelix", false);
                }
            }
        }

        [Fact]
        public void RegistryStorageReadsInterfacesFlagsAndConfiguration()
        {
            // With no hive given, the key is created under CurrentUser.
            using (var registry = new TestRegistryKey())
            {
                // The key mirrors the TCP/IP interface parameters layout, with "{nic}" as the
                // interface id.
                using (var nic = registry.Key.CreateSubKey(@"SYSTEM\CurrentControlSet\Services\Tcpip\Parameters\Interfaces\{nic}"))
                {
                    nic.SetValue("NameServer", "127.0.0.1,127.0.0.2");
                    nic.SetValue("DnsBindAddress", "127.0.0.1");
                }

                var storage = new BaseRegistryStorage(registry.Wrapper);
                // An interface with no key of its own gives false here, and null (not an empty
                // list) from DhcpNameservers.
                Assert.True(storage.HasDnsViaDhcp("{nic}"));
                Assert.False(storage.HasDnsViaDhcp("{other}"));
                // The comma-separated text is parsed in its stored order.
                Assert.Equal(new[] { IPAddress.Loopback, IPAddress.Parse("127.0.0.2") }, storage.DhcpNameservers("{nic}"));
                Assert.Null(storage.DhcpNameservers("{other}"));
                Assert.True(storage.HasSecureDnsEnabled("{nic}"));
                // No debug flags are stored, so the list is empty.
                Assert.Empty(storage.GetDebugFlags());

                var configuration = new ConfigurationRegistryStorage(registry.Wrapper);
                // An unset setting reads as an empty string from GetValue. The list returned by
                // GetConfigurationList gives null for an unset key instead.
                Assert.Equal(string.Empty, configuration.GetValue((Keys)4));
                Assert.True(configuration.SaveValue((Keys)4, "four"));
                Assert.Equal("four", configuration.GetValue((Keys)4));
                // Saving a list adds to the stored settings: the earlier "four" survives, as the
                // next asserts show.
                Assert.True(configuration.SaveConfigurationList(new Configurations { { (Keys)2, "two" } }));
                var list = configuration.GetConfigurationList("owner");
                Assert.Equal("two", list.GetValue((Keys)2));
                Assert.Equal("four", list.GetValue((Keys)4));
                Assert.Null(list.GetValue((Keys)9));

                // A user who may only read the key still reads the settings and the interfaces.
                using (var readOnly = Registry.CurrentUser.OpenSubKey(registry.Path))
                {
                    // OpenSubKey without the writable flag gives a read-only key.
                    Assert.Equal("four", new ConfigurationRegistryStorage(new RegistryWrapper(readOnly)).GetValue((Keys)4));
                    var readOnlyStorage = new BaseRegistryStorage(new RegistryWrapper(readOnly));
                    Assert.True(readOnlyStorage.HasSecureDnsEnabled("{nic}"));
                    Assert.False(readOnlyStorage.HasSecureDnsEnabled("{other}"));
                }
            }
        }

        [Fact]
        public void SecdnsCacheIsReusedForItsLifetimeAndMissingFieldsAreReported()
        {
            using (var registry = new TestRegistryKey())
            {
                // The cache lives in a subkey whose path is built from SecdnsInteraction's
                // constants.
                var cachePath = SecdnsInteraction.RegKeyPath + "\\" + SecdnsInteraction.ConstKeyDnsApiCache;
                var storage = new SecdnsRegistryStorage(TimeSpan.FromHours(1), registry.Wrapper);
                // Before any cache exists, DnsClientInfo throws and CachedNameservers returns
                // null.
                Assert.Throws<NoSecdnsInfoFromService>(() => storage.DnsClientInfo());
                Assert.Null(storage.CachedNameservers("{nic}"));

                using (var cache = registry.Key.CreateSubKey(cachePath))
                {
                    cache.SetValue(CommonHeimdalData.SecDNS.NameServersField, "127.0.0.1,127.0.0.2");
                    cache.SetValue(CommonHeimdalData.SecDNS.SuffixField, "corp.example");
                    var missing = Assert.Throws<NoSecdnsInfoFromService>(() => storage.DnsClientInfo());
                    // The exception message names the missing field, here the last-updated field.
                    Assert.Equal(CommonHeimdalData.SecDNS.LastUpdatedField, missing.Message);
                    cache.SetValue(CommonHeimdalData.SecDNS.LastUpdatedField, "2026-12-01 10:00:00");
                    // A per-interface subkey under the cache holds that interface's own server
                    // list.
                    cache.CreateSubKey("{nic}").SetValue(CommonHeimdalData.SecDNS.NameServersField, "127.0.0.3");
                }

                var info = storage.DnsClientInfo();
                // The expected servers are in the opposite order to the stored text, so the test
                // depends on how DnsClientInfoBase equality treats order.
                Assert.Equal(new DnsClientInfoBase(new List<IPAddress> { IPAddress.Parse("127.0.0.2"), IPAddress.Loopback }, "corp.example", TimeSpan.Zero), info);
                // LastUpdated parses the stored timestamp text.
                Assert.Equal(new DateTime(2026, 12, 1, 10, 0, 0), storage.LastUpdated());
                Assert.Equal(new[] { IPAddress.Parse("127.0.0.3") }, storage.CachedNameservers("{nic}"));

                using (var cache = registry.Key.OpenSubKey(cachePath, true))
                {
                    // The server list is blanked after the first successful read.
                    cache.SetValue(CommonHeimdalData.SecDNS.NameServersField, "");
                }

                // Within the one-hour lifetime the cached object itself is returned, so the
                // blanked field goes unnoticed.
                Assert.Same(info, storage.DnsClientInfo());
                // A zero lifetime forces a fresh read. That read sees the empty server list and
                // throws, naming that field.
                var fresh = new SecdnsRegistryStorage(TimeSpan.Zero, registry.Wrapper);
                var empty = Assert.Throws<NoSecdnsInfoFromService>(() => fresh.DnsClientInfo());
                Assert.Equal(CommonHeimdalData.SecDNS.NameServersField, empty.Message);
            }
        }
    }
}
