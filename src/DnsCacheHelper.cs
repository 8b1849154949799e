/*
 * Clears the local DNS resolver cache in two ways, first through DnsFlushResolverCache in
 * dnsapi.dll and then by running ipconfig /flushdns. It then may restart the Windows Dnscache
 * service: always when the caller forces it, otherwise only when a probe lookup of the configured
 * test hostname fails within a timeout. Each stage is timed with a Stopwatch, and the timing is
 * logged only when DebugFlagsCtrl reports the timing debug flag as set. The flush steps, the
 * restart and the probe catch and log their own exceptions rather than throwing them.
 */
namespace Belrabex.Utilities
{
    using System;
    using System.Diagnostics;
    using System.Diagnostics.CodeAnalysis;
    using System.Net;
    using System.Runtime.InteropServices;
    using System.ServiceProcess;

    using log4net;

    public class DnsCacheHelper
    {
        private static readonly ILog Log = LogManager.GetLogger(typeof(DnsCacheHelper));

        /// <summary>
        /// Native resolver-cache flush; its uint result is only logged and never checked.
        /// </summary>
        [DllImport("dnsapi.dll", EntryPoint = "DnsFlushResolverCache")]
        private static extern uint DnsFlushResolverCache();

        public static void FlushMyCache(bool forceDnscacheClientRestart = false, TimeSpan cacheClientMaxTimeout = default(TimeSpan))
        {
            var stopWatch = Stopwatch.StartNew();

            try
            {
                var flushDnsResolveCache = DnsFlushResolverCache();
                Log.DebugFormat("DnsFlushResolverCache returned  --> {0}", flushDnsResolveCache);
            }
            catch (Exception ex)
            {
                Log.Info("Error ending DnsFlushResolverCache", ex);
            }

           stopWatch.Stop();
           // The logging lambda runs only when the timing flag is set, so the message is built
           // only then.
           Configuration.DebugFlags.DebugFlagsCtrl.AssumeSet(CommonHeimdalData.Registry.TimingDebugKey, () => Log.DebugFormat("Timing of DnsFlushResolverCache was {0}", stopWatch.Elapsed));

            stopWatch = Stopwatch.StartNew();
            try
            {
                var processInfo = new ProcessStartInfo();
                processInfo.UseShellExecute = false;
                processInfo.RedirectStandardOutput = true;
                processInfo.FileName = "ipconfig";
                processInfo.Arguments = "/flushdns";
                // Runs ipconfig directly, without the shell, and blocks until it exits; the
                // redirected output is read after exit.
                using (var dnsResolveFlushProcess = Process.Start(processInfo))
                {
                    dnsResolveFlushProcess.WaitForExit();
                    var output = dnsResolveFlushProcess.StandardOutput.ReadToEnd();
                }
            }
            catch (Exception ex)
            {
                Log.Info("Error from IPConfig /flushdns", ex);
            }

            stopWatch.Stop();
            Configuration.DebugFlags.DebugFlagsCtrl.AssumeSet(CommonHeimdalData.Registry.TimingDebugKey, () => Log.DebugFormat("Timing of ipconfig /flushdns {0}", stopWatch.Elapsed));


            // On the forced path, a default (zero) timeout means the configured wait and retry
            // count are used; otherwise the given total is spread over a single try.
            if (forceDnscacheClientRestart)
            {
                Configuration.DebugFlags.DebugFlagsCtrl.TimeIt(() =>
                {
                    if (cacheClientMaxTimeout == default(TimeSpan))
                    {
                        RestartDnsCashClient();
                    }
                    else
                    {
                        RestartDnsCashClient(cacheClientMaxTimeout, 1);
                    }
                }
                ,sw => Log.DebugFormat("Timing of ForceRestart of dns client was {0}, {1}" , sw.Elapsed, cacheClientMaxTimeout));
            }
            else
            {
                // Set inside the timed lambda and read by the logging lambda, so the timing
                // message says whether a restart happened.
                var didRestart = false;
                Configuration.DebugFlags.DebugFlagsCtrl.TimeIt(() =>
                {
                    if (!CanDoDnsLookup(CommonHeimdalData.SecDNS.TestDnsHostname))
                    {
                        didRestart = true;
                        RestartDnsCashClient();
                    }
                }
                , sw => Log.DebugFormat("Timing of RestartDnsCashClient was {0}, {1}" , sw.Elapsed, didRestart));
            }
        }

        private static void RestartDnsCashClient()
        {
            RestartDnsCashClientWithWaitPerTry(CommonHeimdalData.SecDNS.RestartDnsCacheMaxWaitTime, CommonHeimdalData.SecDNS.DnsClientRestartCount);
        }

        private static void RestartDnsCashClient(TimeSpan totalMaxWaitTime, int restartCount = 1)
        {
            // Halves the total wait and shares it among the tries, e.g. a total of 10 s with
            // restartCount 1 gives 10000 / 2 / 1 = 5000 ms per wait. A restartCount of 0 makes the
            // division give infinity, which TimeSpan.FromMilliseconds rejects with an
            // OverflowException.
            TimeSpan maxWaitPerTry = TimeSpan.FromMilliseconds(totalMaxWaitTime.TotalMilliseconds / 2 / restartCount);
            RestartDnsCashClientWithWaitPerTry(maxWaitPerTry, restartCount);
        }

        /// <summary>
        /// Makes up to restartCount tries to bring the service through Stopped and back to Running.
        /// The stop waits use maxWaitPerTry, but the start wait uses the configured
        /// RestartDnsCacheMaxWaitTime.
        /// </summary>
        private static void RestartDnsCashClientWithWaitPerTry(TimeSpan maxWaitPerTry, int restartCount)
        {
            var stopWatch = Stopwatch.StartNew();
            try
            {
                using (var service = new ServiceController("Dnscache"))
                {
                    // Runs the body restartCount times with i counting down, e.g. restartCount 3
                    // gives i = 2, 1, 0; the logs show i as the number of tries left.
                    for (int i = restartCount; i-- > 0; )
                    {
                        // A running service is stopped first; if it doesn't reach Stopped in time,
                        // the next try begins.
                        if (service.Status.Equals(ServiceControllerStatus.Running))
                        {
                            try
                            {
                                service.Stop();
                               
                                service.WaitForStatus(ServiceControllerStatus.Stopped, maxWaitPerTry);
                                Log.DebugFormat("Stop pending was successfully stopped");
                            }
                            catch (System.ServiceProcess.TimeoutException)
                            {
                                Log.DebugFormat("dns service was in the status {0} - try {1}", service.Status, i);
                                continue;
                            }
                        }

                        // Covers a service that was already stopping at the start of the try.
                        if (service.Status.Equals(ServiceControllerStatus.StopPending))
                        {
                            try
                            {
                                Log.DebugFormat("starting wait for stop  pending");
                                service.WaitForStatus(ServiceControllerStatus.Stopped, maxWaitPerTry);
                                Log.DebugFormat("stop pending service wait stopping succeeded");
                            }
                            catch (System.ServiceProcess.TimeoutException)
                            {
                                Log.DebugFormat("dns service was in the status {0} - try{1}", service.Status, i);
                                continue;
                            }
                        }

                        // Starts the service only when it is neither Running nor StopPending; a
                        // successful start ends the loop.
                        if (!service.Status.Equals(ServiceControllerStatus.Running) && !service.Status.Equals(ServiceControllerStatus.StopPending))
                        {
                            try
                            {
                                service.Start();
                                service.WaitForStatus(ServiceControllerStatus.Running, CommonHeimdalData.SecDNS.RestartDnsCacheMaxWaitTime);
                                Log.DebugFormat("DnsCashClient was successfully starting");
                                break;
                            }
                            catch (System.ServiceProcess.TimeoutException)
                            {
                                Log.DebugFormat("dns service was in the status {0} - try {1}", service.Status, i);
                                continue;
                            }
                            catch (InvalidOperationException)
                            {
                                Log.DebugFormat("Service has been removed. Restart causing exception {0}", i);
                               
                                continue;
                            }
                        }

                        // Reached only when the service was Running or StopPending at the start
                        // check; the loop then tries again.
                        Log.DebugFormat("unknown status {0}  -try {1}", service.Status, i);

                    } 
                }

            }
            catch (Exception e)
            {
                Log.Warn("Could not restart service", e);
            }
            finally
            {
                stopWatch.Stop();
                Configuration.DebugFlags.DebugFlagsCtrl.AssumeSet(CommonHeimdalData.Registry.TimingDebugKey, () => Log.DebugFormat("Timing of RestartDnsCashClient call was {0}", stopWatch.Elapsed));
            }
        }

        [SuppressMessage("ReSharper", "CatchAllClause", Justification = "Want to catch all exceptions")]
        [SuppressMessage("ReSharper", "EmptyGeneralCatchClause", Justification = "Want to catch all exceptions")]
        public static bool CanDoDnsLookup(string testDomain = null)
        {
            // Uses the configured probe timeout.
            return CanDoDnsLookup(CommonHeimdalData.SecDNS.TestLookupTimeout, testDomain);
        }

        public static bool CanDoDnsLookup(TimeSpan timeOut, string testDomain = null)
        {
            // Only null is replaced by the configured test hostname; an empty string is passed on
            // to the lookup.
            if (testDomain == null)
            {
                testDomain = CommonHeimdalData.SecDNS.TestDnsHostname;
            }

            try
            {
                // Starts the lookup asynchronously so the wait can be bounded by timeOut; if the
                // wait expires, the lookup is not ended and false is returned.
                var asyncResult = Dns.BeginGetHostAddresses(testDomain, null, null);
                if (asyncResult.AsyncWaitHandle.WaitOne(timeOut, false))
                {
                    var res = Dns.EndGetHostAddresses(asyncResult);
                    Configuration.DebugFlags.DebugFlagsCtrl.AssumeSet(CommonHeimdalData.Registry.ClientDnsResolveDebugFlag, () => Log.DebugFormat("Resolved {0} to {1} for timeout {2}", testDomain, string.Join<IPAddress>(", ", res), timeOut));
                    // Counts as working only if at least one address came back.
                    return res.Length > 0;
                }

                Configuration.DebugFlags.DebugFlagsCtrl.AssumeSet(CommonHeimdalData.Registry.ClientDnsResolveDebugFlag, () => Log.DebugFormat("Lookup of {0} timed out after {1}", testDomain, timeOut));
                return false;
            }
            catch (Exception)
            {
                Configuration.DebugFlags.DebugFlagsCtrl.AssumeSet(CommonHeimdalData.Registry.ClientDnsResolveDebugFlag, () => Log.DebugFormat("Could not resolve {0} for timeout {1}", testDomain, timeOut));
                return false;
            }
        }
    }
}
