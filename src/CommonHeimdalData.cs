/*
 * Gathers the constants and static defaults shared across the agent: folders and files under the
 * machine-wide application data directory, service endpoints, timeouts and limits, registry key
 * paths, blackboard keys, DNS parsing patterns and license identifiers. Almost everything is a
 * static field set by its initializer, and several fields are built from fields declared above
 * them, so the order in which they are declared matters. The only behaviour is
 * PolicyKeys.GetSettings. It turns each policy key into a typed PolicySetting bound to a
 * blackboard, with a default value and sometimes a list of range predicates. It caches the
 * resulting dictionary for as long as callers keep passing the same blackboard.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Net;
using System.Text.RegularExpressions;
using Belrabex.Utilities.BlackBoard;
using Belrabex.Utilities.Configuration;
using Belrabex.Utilities.Configuration.DebugFlags;
using Belrabex.Utilities.Licensing;
using Belrabex.Utilities.Localization;
using Belrabex.Utilities.Policy;
using Environment = System.Environment;

namespace Belrabex.Utilities
{
    /// <summary>
    /// Not declared static, but every member here is static or a nested static class, so no
    /// instance is needed to reach any of it.
    /// </summary>
    public class CommonHeimdalData
    {
        private const string projectLocation = @"heimdal_trace";

        /// <summary>
        /// Has no initializer, so it stays null until some other code assigns it; readers must
        /// check before using it.
        /// </summary>
        public static CultureInfo CultureInfo;

        /// <summary>
        /// Evaluated once, when the type is initialized, from the machine-wide application data
        /// folder plus a product subfolder. Every file path below, such as the trace folder,
        /// databases, policy and bloom filter, is combined from this value.
        /// </summary>
        public static string HeimdalCommonDataDirectory = Path.Combine(
            Environment.GetFolderPath(
                Environment.SpecialFolder.CommonApplicationData),
            "Belrabex Security");

        /// <summary>
        /// Static initializers run in declaration order, so this must stay below
        /// HeimdalCommonDataDirectory; if it were moved above, Path.Combine would receive null and
        /// the type initializer would throw. The backslash in the second argument makes the result
        /// "&lt;data dir&gt;\Trace\Heimdal" on Windows.
        /// </summary>
        public static string TraceDirectory = Path.Combine(
            HeimdalCommonDataDirectory,
            @"Trace\Heimdal");

        public static string HeimdalUrl = @"http://www.vendor.example/";

        public static string HeimdalFeaturesUrl = @"http://www.vendor.example/?page_id=34";

        /// <summary>
        /// Appends a relative segment to HeimdalUrl, which already ends in a slash, so no separator
        /// is added here. It depends on HeimdalUrl being initialized first; if reordered,
        /// concatenation with the still-null string would quietly yield only the suffix.
        /// </summary>
        public static string FeedBackUrl = HeimdalUrl + @"tilbagemeldinger/";

        public static string SupportUrl = @"https://203.0.113.10/support";

        /// <summary>
        /// Same ordering rule: ReleaseNotesUrl, ManualUrl, FAQUrl and MalwareUrl each append to
        /// SupportUrl, which has no trailing slash, so each suffix starts with one. The %20
        /// sequences are URL-encoded spaces.
        /// </summary>
        public static string ReleaseNotesUrl = SupportUrl + @"/Release%20Notes/";

        public static string ManualUrl = SupportUrl + @"/Installation%20Guides/";

        public static string FAQUrl = SupportUrl + @"/FAQ/";

        public static string MalwareUrl = SupportUrl + @"/Malware/";

        #region WMI

        public static TimeSpan WmiConnectTimeout = TimeSpan.FromSeconds(3);

        #endregion

        public static TimeSpan LicenseDownloadTimeout = TimeSpan.FromSeconds(10);

        public static int MaxDownloadLicenseTries = 3;

        /// <summary>
        /// The configuration and log databases sit side by side in the shared data directory, so
        /// every account on the machine resolves the same two paths.
        /// </summary>
        public static string SqlLiteConfigDat = Path.Combine(
            HeimdalCommonDataDirectory,
            "config.sl3");
       
        public static string SqlLiteLogsDat = Path.Combine(
            HeimdalCommonDataDirectory,
            "logs.sl3");

        public static string CommonDataPatchesXml = Path.Combine(
            HeimdalCommonDataDirectory,
            "patches.xml");

        public static string BloomFilterName = "bloomfilter";

        /// <summary>
        /// Must stay after BloomFilterName. The name has no extension, so the path is simply
        /// "&lt;data dir&gt;\bloomfilter".
        /// </summary>
        public static string BloomFilterPath = Path.Combine(HeimdalCommonDataDirectory, BloomFilterName);

        public static string PolicyFileName = "settings.xml";

        /// <summary>
        /// Same pattern: PolicyFileName must be initialized first, giving "&lt;data
        /// dir&gt;\settings.xml".
        /// </summary>
        public static string PolicyPath = Path.Combine(HeimdalCommonDataDirectory, PolicyFileName);

        /// <summary>
        /// BankerFileName further down differs from this file name only in letter case; by default
        /// Windows file systems treat such names as the same file.
        /// </summary>
        public static string CommonDataBankersXml = Path.Combine(HeimdalCommonDataDirectory, "banker.xml");

        public static string LicenseEndpointString = @"https://203.0.113.10/LicenseServiceNet/v2/license/";

        /// <summary>
        /// Unlike HeimdalCommonDataDirectory this folder is per user, so its value depends on the
        /// account the process runs under.
        /// </summary>
        public static string LocalApplicationData = Environment.GetFolderPath(
            Environment.SpecialFolder.LocalApplicationData);

        /// <summary>
        /// Unit is milliseconds held as a double, one hour = 3,600,000, not a TimeSpan, so it must
        /// not be mixed with the TimeSpan intervals around it.
        /// </summary>
        public static double DefaultScanInterval = TimeSpan.FromHours(1).TotalMilliseconds;

        public static TimeSpan PatchingHistoryStaleTimeout = TimeSpan.FromHours(1);

        public static int PatchingTrialLimit = 5;

        public static TimeSpan ForwardingMaxTime = TimeSpan.FromSeconds(10);

        public static int ForwardBatchSize = 35;

        /// <summary>
        /// Copies ForwardBatchSize's value once at initialization, giving 35; as an int it is a
        /// separate copy, so later changes to ForwardBatchSize do not change it.
        /// </summary>
        public static int ForwardQueueSize = ForwardBatchSize;

        public static string BankerFileName = @"Banker.xml";

        public static TimeSpan ServiceStateCheckInterval = TimeSpan.FromSeconds(5);

        /// <summary>
        /// Holds a localization resource key, not display text.
        /// </summary>
        public static string PolicyDisabledResourceKey = "IDS_POLICY_DISABLED";

        #region Nested type: BlackBoard

        /// <summary>
        /// Groups the string keys used to post and read values on the blackboard: event names,
        /// values outside the policy set, and the policy keys that GetSettings turns into settings.
        /// </summary>
        public static class BlackBoard
        {
            public static class EventKeys
            {
                public static StringKey LicenseRegistered = new StringKey("licenseregistered");
                public static StringKey ClientLoggedOnEvent = new StringKey("clientloggedon");
                public static StringKey ProxySettingsChangedEvent = new StringKey("proxysettingschanged");
                public static StringKey SecDNSInterfaceOverridden = new StringKey("secdnsinterfaceoverridden");
                public static StringKey SecDNSRunningButOverridden = new StringKey("secdnsrunningbutoverridden");
                public static StringKey FundamentalSoftwareUpdate = new StringKey("fundamentalupdate");
                public static StringKey SecDNSProblemsEvent = new StringKey("secdnsproblems");
                public static StringKey SecDNSRunning = new StringKey("secdnsrunning");
            }

            #region Nested type: NonPolicyKeys

            /// <summary>
            /// GetSettings registers none of these four keys, so they get no default or validation
            /// from it.
            /// </summary>
            public static class NonPolicyKeys
            {
                public static StringKey LicenseActivationKey = new StringKey("licenseactivationkey");
                public static StringKey AgentID = new StringKey("agentid");
                public static StringKey AgentVersion = new StringKey("agentversion");
                public static StringKey LicenseActivationKeyRead = new StringKey("licenseactivationkeyread");
            }

            #endregion

            #region Nested type: PolicyKeys

            /// <summary>
            /// GetSettings registers each of the 25 StringKey fields below exactly once. The five
            /// FeatureKey fields are not entries themselves; they serve only as the license
            /// dependencies of the feature toggles.
            /// </summary>
            public static class PolicyKeys
            {
                public static readonly StringKey MalwareTrafficDetection = new StringKey("enable_malware_network_detection");
                public static readonly StringKey ScanInterval = new StringKey("scaninterval");
                public static readonly StringKey UpdateInterval = new StringKey("updateinterval");
                public static readonly StringKey Language = new StringKey("language");
                public static readonly StringKey UpdateErrorRetryInterval = new StringKey("updateerrorretryinterval");
                public static readonly StringKey PingRescheduleInterval = new StringKey("ping_reschedule_interval");
                public static readonly StringKey DebugFlagsCheckInterval = new StringKey("debugflags_check_interval");
                public static readonly StringKey PingForwardingInterval = new StringKey("ping_forwarding_interval");
                public static readonly StringKey ProxyPort = new StringKey("proxyport");
                public static readonly StringKey RefreshGroupMembershipInterval = new StringKey("refresh_group_membership_interval");
                public static readonly StringKey ProxyHost = new StringKey("proxyhost");
                public static readonly StringKey ProxyUserName = new StringKey("proxyusername");
                public static readonly StringKey ProxyPwd = new StringKey("proxypassword");
                public static readonly StringKey ProxyDomain = new StringKey("proxydomain");
                public static readonly StringKey ProxyType = new StringKey("proxytype");
                public static readonly StringKey Exceptions = new StringKey("exceptions");
                public static readonly StringKey BetaFeature = new StringKey("feature_beta");
                public static readonly StringKey SecDNSFeature = new StringKey("feature_secdns");
                public static readonly StringKey ScanningFeature = new StringKey("feature_scanning");
                public static readonly StringKey MalwareDetectionFeature = new StringKey("feature_malware_detection");
                public static readonly StringKey ForwardingFeature = new StringKey("feature_forwarding");
                public static readonly StringKey PatchingFeature = new StringKey("feature_patching");
                public static readonly StringKey ShowBalloonTips = new StringKey("show_balloontips");
                public static readonly StringKey DumpMatcherToLog = new StringKey("D.DumpMatcherInformation");
                public static readonly StringKey SecDnsDownCountMax = new StringKey("secdns_downcount_max");

                /// <summary>
                /// Each is the license-availability aspect of one feature. Static readonly
                /// initializers finish before GetSettings can run, so these are never null when the
                /// toggles call DependsOn.
                /// </summary>
                public static readonly FeatureKey PatchingLicenseAvailable = Features.Patching.Aspect(FeatureAspect.LicenseAvailable);
                public static readonly FeatureKey BetaLicenseAvailable = Features.Beta.Aspect(FeatureAspect.LicenseAvailable);
                public static readonly FeatureKey SecDNSLicenseAvailable = Features.SecDns.Aspect(FeatureAspect.LicenseAvailable);
                public static readonly FeatureKey MalwareDetectionLicenseAvailable = Features.MalwareDetection.Aspect(FeatureAspect.LicenseAvailable);
                public static readonly FeatureKey LogForwardingLicenseAvailable = Features.LogForwarding.Aspect(FeatureAspect.LicenseAvailable);

                /// <summary>
                /// The cache is a pair: CachedResult is reused only while CachedResultBlackBoard
                /// equals the caller's blackboard. Only one blackboard's dictionary is kept, so
                /// switching back and forth between two blackboards rebuilds it on every switch.
                /// </summary>
                private static Dictionary<string, IPolicy> CachedResult;
                private static IBlackBoard CachedResultBlackBoard;

                /// <summary>
                /// Maps each key's ToString() text to its policy. A cache hit returns the same
                /// dictionary instance, so changes one caller makes to it are seen by later
                /// callers. A miss records the blackboard, creates a new dictionary and adds every
                /// setting. Dictionary.Add throws ArgumentException if two keys give the same text,
                /// so any new key needs distinct text. Each rebuild also adds one subscription to
                /// the blackboard passed in.
                /// </summary>
                public static Dictionary<string, IPolicy> GetSettings(IBlackBoard blackBoard)
                {
                    // CachedResultBlackBoard is assigned whenever CachedResult is, so once
                    // CachedResult is non-null it can be compared without a null check.
                    if (CachedResult != null && CachedResultBlackBoard.Equals(blackBoard)) return CachedResult;

                    CachedResultBlackBoard = blackBoard;

                    CachedResult = new Dictionary<string, IPolicy>();

                    CachedResult.Add(ShowBalloonTips.ToString(), PolicySetting<bool>.New(ShowBalloonTips, true, blackBoard));
                    CachedResult.Add(Exceptions.ToString(), PolicySetting<ExceptionList>.New(Exceptions, new ExceptionList(), blackBoard));
                    CachedResult.Add(ProxyUserName.ToString(), PolicySetting<string>.New(ProxyUserName, string.Empty, blackBoard));
                    CachedResult.Add(ProxyPwd.ToString(), PolicySetting<string>.New(ProxyPwd, string.Empty, blackBoard));
                    // This is the only string setting whose default is null rather than empty, so
                    // "no proxy host" shows up as null.
                    CachedResult.Add(ProxyHost.ToString(), PolicySetting<string>.New(ProxyHost, null, blackBoard));
                    // The single predicate accepts 1 through 65535 (ushort.MaxValue): 8080 and
                    // 65535 pass, while 0 and 70000 fail.
                    CachedResult.Add(ProxyPort.ToString(), PolicySetting<int>.New(ProxyPort, 8080, blackBoard,
                                                                                    new List<Func<int, bool>>
                                                                                    {
                                                                                        a => a > 0 && a <= ushort.MaxValue
                                                                                    }));

                    CachedResult.Add(ProxyDomain.ToString(), PolicySetting<string>.New(ProxyDomain, string.Empty, blackBoard));
                    CachedResult.Add(ProxyType.ToString(), PolicySetting<string>.New(ProxyType, string.Empty, blackBoard));
                    // Only negative counts fail; 0 passes, and the default is 5.
                    CachedResult.Add(SecDnsDownCountMax.ToString(), PolicySetting<int>.New(SecDnsDownCountMax, 5, blackBoard,
                                                                                    new List<Func<int, bool>>
                                                                                    {
                                                                                        a => a >= 0
                                                                                    }));

                    // Accepted only if it equals the Code of a language from
                    // Language.GetAllLanguages(), which is queried again on every check. Contains
                    // uses ordinal comparison, so "en-gb" fails where "en-GB" passes. The default is
                    // the library's default language, en-GB.
                    CachedResult.Add(Language.ToString(), PolicySetting<string>.New(Language, Localization.Language.GetDefaultLanguage().Code, blackBoard,
                                                                                    new List<Func<string, bool>>
                                                                                    {
                                                                                        a =>
                                                                                        {
                                                                                            var la = Localization.Language.GetAllLanguages();
                                                                                            return la.Select(l => l.Code).Contains(a);
                                                                                        }
                                                                                    }));
                    // Accepts 1 to 10 minutes inclusive. The 5-minute default lies inside; 30
                    // seconds or 11 minutes fail.
                    CachedResult.Add(UpdateErrorRetryInterval.ToString(),
                                        PolicySetting<TimeSpan>.New(UpdateErrorRetryInterval,
                                                                    TimeSpan.FromMinutes(5), blackBoard,
                                                                    new List<Func<TimeSpan, bool>>
                                                                    {
                                                                        a => a >= TimeSpan.FromMinutes(1) && a <= TimeSpan.FromMinutes(10)
                                                                    }));
                    // The bounds are two separate predicates: 90 minutes passes both, 30 minutes
                    // fails the first and 3 hours fails the second. The one-hour default sits
                    // exactly on the lower bound, so the interval can only be lengthened.
                    CachedResult.Add(UpdateInterval.ToString(),
                                        PolicySetting<TimeSpan>.New(UpdateInterval,
                                                                    TimeSpan.FromHours(1), blackBoard,
                                                                    new List<Func<TimeSpan, bool>>
                                                                    {
                                                                        a => a >= TimeSpan.FromHours(1),
                                                                        a => a <= TimeSpan.FromHours(2)
                                                                    }));
                    // Accepts 30 minutes to 1 hour. The default sits on the upper bound and equals
                    // DefaultScanInterval (3,600,000 ms), so the interval can only be shortened,
                    // for example to 45 minutes.
                    CachedResult.Add(ScanInterval.ToString(),
                                        PolicySetting<TimeSpan>.New(ScanInterval,
                                                                    TimeSpan.FromHours(1), blackBoard,
                                                                    new List<Func<TimeSpan, bool>>
                                                                    {
                                                                        a => a >= TimeSpan.FromMinutes(30),
                                                                        a => a <= TimeSpan.FromHours(1)
                                                                    }));
                    
                    // This method passes no predicate list for this setting, for
                    // DebugFlagsCheckInterval or for RefreshGroupMembershipInterval, so it applies
                    // no range check to them.
                    CachedResult.Add(PingRescheduleInterval.ToString(),
                                        PolicySetting<TimeSpan>.New(PingRescheduleInterval,
                                                                    TimeSpan.FromMinutes(1), blackBoard));
                    CachedResult.Add(DebugFlagsCheckInterval.ToString(),
                                        PolicySetting<TimeSpan>.New(DebugFlagsCheckInterval,
                                                                    TimeSpan.FromMinutes(1), blackBoard));
                    // Accepts 1 to 24 hours inclusive; the 24-hour default is the upper bound.
                    CachedResult.Add(PingForwardingInterval.ToString(),
                                        PolicySetting<TimeSpan>.New(PingForwardingInterval,
                                                                    TimeSpan.FromHours(24), blackBoard,
                                                                    new List<Func<TimeSpan, bool>>
                                                                    {
                                                                        a => a >= TimeSpan.FromHours(1) && a <= TimeSpan.FromHours(24)
                                                                    }));
                    CachedResult.Add(RefreshGroupMembershipInterval.ToString(),
                                        PolicySetting<TimeSpan>.New(RefreshGroupMembershipInterval,
                                                                    TimeSpan.FromMinutes(5), blackBoard));

                    // The feature toggles are created and linked first, and added to the
                    // dictionary only at the end. Each AdminView.DependsOn ties the toggle's admin
                    // view to the license-availability key of its feature.
                    var secDnsPolicy = PolicySetting<bool>.New(SecDNSFeature, false, blackBoard);
                    secDnsPolicy.AdminView.DependsOn(SecDNSLicenseAvailable);

                    var forwardingPolicy = PolicySetting<bool>.New(ForwardingFeature, true, blackBoard);
                    forwardingPolicy.AdminView.DependsOn(LogForwardingLicenseAvailable);
                    
                    // Scanning depends on the patching license, the same key the patching toggle
                    // uses, so both follow one license.
                    var scanningPolicy = PolicySetting<bool>.New(ScanningFeature, false, blackBoard);
                    scanningPolicy.AdminView.DependsOn(PatchingLicenseAvailable);

                    var patchingPolicy = PolicySetting<bool>.New(PatchingFeature, false, blackBoard);
                    patchingPolicy.AdminView.DependsOn(PatchingLicenseAvailable);

                    // Beta and forwarding default to true; the other feature toggles default to
                    // false.
                    var betaPolicy = PolicySetting<bool>.New(BetaFeature, true, blackBoard);
                    betaPolicy.AdminView.DependsOn(BetaLicenseAvailable);

                    var malwareDetectionPolicy = PolicySetting<bool>.New(MalwareDetectionFeature, false, blackBoard);
                    malwareDetectionPolicy.AdminView.DependsOn(MalwareDetectionLicenseAvailable);

                    // Uses the same license key as MalwareDetectionFeature, so both malware
                    // settings follow one license.
                    var malwareTrafficDetectionPolicy = PolicySetting<bool>.New(MalwareTrafficDetection, false, blackBoard);
                    malwareTrafficDetectionPolicy.AdminView.DependsOn(MalwareDetectionLicenseAvailable);

                    var dumpMatcherToLogPolicy = PolicySetting<bool>.New(DumpMatcherToLog, false, blackBoard);
                    // When the policy-value aspect of DumpMatcherToLog changes, the handler passes
                    // its third argument, the new bool, to DebugFlagsCtrl.Override with
                    // Registry.DumpMatcherInformation. The last segment of that path is the same
                    // text as this key. This runs on each rebuild, against the blackboard passed
                    // in.
                    blackBoard.Subscribe<bool>(DumpMatcherToLog.PolicyAspect(PolicyAspect.PolicyValue),
                                         (a, b, c) => DebugFlagsCtrl.Override(Registry.DumpMatcherInformation, c));


                    CachedResult.Add(DumpMatcherToLog.ToString(), dumpMatcherToLogPolicy);

                    CachedResult.Add(MalwareTrafficDetection.ToString(), malwareTrafficDetectionPolicy);
                    CachedResult.Add(SecDNSFeature.ToString(), secDnsPolicy);
                    CachedResult.Add(ScanningFeature.ToString(), scanningPolicy);
                    CachedResult.Add(PatchingFeature.ToString(), patchingPolicy);
                    CachedResult.Add(MalwareDetectionFeature.ToString(), malwareDetectionPolicy);
                    CachedResult.Add(BetaFeature.ToString(), betaPolicy);
                    CachedResult.Add(ForwardingFeature.ToString(), forwardingPolicy);

                    // The same instance stays in the cache, so the next call with an equal
                    // blackboard returns it without building again.
                    return CachedResult;
                }
            }

            #endregion
        }

        #endregion

        #region Nested type: Registry

        /// <summary>
        /// Holds relative subkey paths with no hive. Each key extends BaseKey, and because they are
        /// const they don't depend on declaration order, unlike the static debug-flag strings
        /// below.
        /// </summary>
        public static class Registry
        {
            public const string BaseKey = @"Software\BELRABEX\Heimdal";

            public const string ConfigurationKey = BaseKey + @"\Configuration";

            public const string ConfigurationDebugFlagsKey = ConfigurationKey + @"\DebugFlags";

            public const string ProxysettingsKey = BaseKey + @"\ProxySettings";

            public const string ExceptionsKey = BaseKey + @"\Exceptions";

            public const string MessagingKey = BaseKey + @"\Messaging";

            public const string LicenseKey = BaseKey + @"\License";

            public const string SecdnsKey = BaseKey + @"\SecDNS";

            public const string SecdnsKey2 = BaseKey + @"\SecDNS2";

            /// <summary>
            /// Each debug flag is a registry path ending in the flag name, e.g.
            /// Software\BELRABEX\Heimdal\Configuration\DebugFlags\D.UseTimingDebugging.
            /// </summary>
            public static string TimingDebugKey =
                ConfigurationDebugFlagsKey + @"\" + @"D.UseTimingDebugging";

            /// <summary>
            /// Each debug-flag field is a static string built from ConfigurationDebugFlagsKey, a
            /// backslash and the flag name, giving for example
            /// Software\BELRABEX\Heimdal\Configuration\DebugFlags\D.SecDNS.UseVerboseLogging.
            /// </summary>
            public static string DnsVerboseDebugKey =
                ConfigurationDebugFlagsKey + @"\" + @"D.SecDNS.UseVerboseLogging";

            public static string UseCnameRemoval = 
                ConfigurationDebugFlagsKey + @"\" + @"D.SecDNS.UseCnameRemoval";

            public static string DumpLoggingJsonDebugFlag =
                ConfigurationDebugFlagsKey + @"\" + @"D.DumpLoggingJson";

            public static string DumpUrlsDebugFlag =
                ConfigurationDebugFlagsKey + @"\" + @"D.SecDNS.DumpUrls";

            public static string ClientDnsResolveDebugFlag =
                ConfigurationDebugFlagsKey + @"\" + @"D.Client.VerifyDNSLookup";

            public static string LicenseDumpDebugFlag =
                ConfigurationDebugFlagsKey + @"\" + @"D.License.Dump";

            /// <summary>
            /// Its last segment equals the text of PolicyKeys.DumpMatcherToLog; GetSettings writes
            /// this flag when that policy value changes.
            /// </summary>
            public static string DumpMatcherInformation =
                ConfigurationDebugFlagsKey + @"\" + @"D.DumpMatcherInformation";

            public static string SetAllTrueDebugFlag =
                ConfigurationDebugFlagsKey + @"\" + @"D.SetAllTrue";

            public static string DumpBlackboardDiagnostics =
                ConfigurationDebugFlagsKey + @"\" + @"D.DumpBlackboardDiagnostics";

            public static string VerifyDnsLookup =
                ConfigurationDebugFlagsKey + @"\" + @"D.VerifyDNSLookup";

            public static string DumpPolicy =
                ConfigurationDebugFlagsKey + @"\" + @"D.DumpPolicy";
        }

        #endregion
       
        #region Nested type: SecDNS

        public static class SecDNS
        {
            /// <summary>
            /// Windows keeps per-interface TCP/IP parameters under this path in the local-machine
            /// hive. Names such as NameServer, SearchList and EnableDHCP in the region below are
            /// standard value names under those interface keys.
            /// </summary>
            public const string InterfacePath = @"SYSTEM\CurrentControlSet\Services\Tcpip\Parameters\Interfaces";

            /// <summary>
            /// With Multiline, ^ matches at the start of every line. The group captures the run of
            /// digits and dots that follows the "Default Gateway:" label and its whitespace.
            /// </summary>
            private const string DefaultGatewayPatternXP = @"^Default Gateway:\s+([0-9\.]+)";

            /// <summary>
            /// Matches a route-table line that begins with whitespace, then the all-zero
            /// destination and all-zero mask columns. Group 1 captures the digits-and-dots token
            /// that comes next.
            /// </summary>
            private const string DefaultGatewayPatternWin7 = @"^\s+0\.0\.0\.0\s+0\.0\.0\.0\s+((?:[0-9.]+){4})";

            #region ipv4

            public static string DomainSuffix = ".secdns.example";

            /// <summary>
            /// IPAddress.Loopback is the IPv4 loopback address, so a listener bound to it is
            /// reachable only from this machine.
            /// </summary>
            public static readonly IPAddress BindAddress = IPAddress.Loopback;

            public static int LocalDNSListenerCount = 100;

            public static readonly TimeSpan
                LocalDNSTimeout = TimeSpan.FromMilliseconds(2500);

            public static TimeSpan CheckLicenseInterval = TimeSpan.FromSeconds(2);

            public static readonly TimeSpan ConfigCheckInterval = TimeSpan.FromMinutes(10);

            public static readonly TimeSpan DnsServerConfigCheckInterval = TimeSpan.FromSeconds(2);

            #endregion

            /// <summary>
            /// Both patterns are built into Regex objects once, at type initialization, and reused
            /// for every match instead of constructing a new Regex per call.
            /// </summary>
            public static readonly Regex DefaultGatewayPatternXPRegex = new Regex(DefaultGatewayPatternXP,
                                                                                 RegexOptions.Multiline);

            public static readonly Regex DefaultGatewayPatternWin7Regex = new Regex(DefaultGatewayPatternWin7,
                                                                               RegexOptions.Multiline);

            public static TimeSpan BloomFilterCheckInterval = TimeSpan.FromMinutes(30);

            public static TimeSpan ServiceKeepAliveInterval = TimeSpan.FromMinutes(15);

            #region Tcpip INterface networkinformation 

            public static string LastUpdatedField = "LastUpdated";

            public static string NameServersField = "NameServer";

            public static string SuffixField= "SearchList";

            public static string TcpLinkage = "Adapters";

            public static string IsDhcpField = "EnableDHCP";

            #endregion

            public static TimeSpan AgentIdCheckInterval = TimeSpan.FromHours(1);

            public static Regex VerifyTxtRecordRegex = new Regex("(^.{0,36}-.+)*");

            /// <summary>
            /// Parsed once at initialization; the value lies in the IPv4 link-local range, which
            /// routers do not forward.
            /// </summary>
            public static IPAddress BlockedIp = IPAddress.Parse("169.254.255.254");

            public static TimeSpan BloomFilterRetryInterval = TimeSpan.FromSeconds(30);

            #region health check

            public static TimeSpan RestartDnsCacheMaxWaitTime = TimeSpan.FromSeconds(5);

            public static string TestDnsHostname = "health1";

            public static TimeSpan TestLookupTimeout = TimeSpan.FromMilliseconds(600);

            /// <summary>
            /// Unlike its neighbours this is a const, so its value is copied into the code that
            /// uses it; changing it requires rebuilding dependent assemblies.
            /// </summary>
            public const int TestDnsHostnameMaxRetry = 5;

            #endregion

            public static TimeSpan ConnectionCheckInterval = TimeSpan.FromSeconds(30);

            public static TimeSpan ConnectionRecheckInterval = TimeSpan.FromSeconds(5);

            public static int DnsClientRestartCount = 3;

            public static TimeSpan SecdnsLookupTimeOut = TimeSpan.FromMilliseconds(500);
        }

        #endregion

        #region Nested type: License

        /// <summary>
        /// Every identifier here is a fixed GUID parsed during type initialization. A malformed
        /// literal would make Guid.Parse throw, and the first use of any License member would then
        /// raise TypeInitializationException.
        /// </summary>
        public static class License
        {
            public static Guid ProLicenseFlag = Guid.Parse("1da95873-dca3-4b81-a1f9-597f23357255");

            public static Guid FreeLicenseFlag = Guid.Parse("9e27e354-e426-4a1c-b5a6-4ac9ce2cf735");

            public static Guid CorpLicenseFlag = Guid.Parse("579cde77-117b-4847-b282-d7f8bd822a24");

            #region License features

            public static Guid ForwardLogsFeature = Guid.Parse("7672ceae-4963-4a97-b4dd-4bc07db42e2b");

            public static Guid SecDnsFeature = Guid.Parse("80edd1c2-0662-4658-9deb-81baef77083b");

            public static Guid VulnerableSoftwarePatchingFeature = Guid.Parse("c5b5abdb-54ce-43f9-806c-a83138830abe");

            public static Guid MalwareDetectionFeature = Guid.Parse("23a41815-a40a-454e-bed0-7e7fdf9a7938");

            public static Guid BetaFeature = Guid.Parse("c4e2e3e4-9e78-40cd-ad2b-027da2b0d889");

            #endregion

            /// <summary>
            /// Interval between license monitoring renewals: four hours.
            /// </summary>
            public static TimeSpan LicenseMonitoringRenewInterval = TimeSpan.FromHours(4);
        }

        #endregion
    }
}
