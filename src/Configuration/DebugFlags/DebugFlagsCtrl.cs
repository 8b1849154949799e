namespace Belrabex.Utilities.Configuration.DebugFlags
{
    using System;
    using System.Diagnostics;
    using Belrabex.Utilities.Storage;

    /// <summary>
    /// Control class allowing the application to do debugging work thats hidden
    /// from the normal user.  This is so we can deploy working application code
    /// with runtime switches that really perform very little work in production
    /// but allow for trouble shooting in non-production environments with little
    /// or no code change.
    /// </summary>
    /// <remarks>
    /// This was built after reviewing the article http://msdn.microsoft.com/en-us/magazine/cc188785.aspx
    /// </remarks>
    public static class DebugFlagsCtrl
    {
        private static readonly object SoftwareDebugFlagsLock = new object();
        private static IDebugFlags impl;

        static DebugFlagsCtrl()
        {
            // Starts with every flag off, so impl is never null before a caller picks another
            // implementation.
            Reset();
        }

        /// <summary>
        /// Allows the developer to revert to an all off set of debug flags.
        /// </summary>
        public static void Reset()
        {
            lock (DebugFlagsCtrl.SoftwareDebugFlagsLock)
            {
                // Replaces the whole implementation, so any earlier Override values are discarded
                // too.
                DebugFlagsCtrl.impl = new StaticDebugFlags(false);
            }
        }

        /// <summary>
        /// Assert that the debug flag represented by 'key' is 'True'.  If
        /// flag is set to 'True', invoke the action specified.
        /// </summary>
        /// <param name="key">Flag to check against</param>
        /// <param name="action">Code to execute if flag is set</param>
        public static void AssumeSet(string key, Action action)
        {
            lock (DebugFlagsCtrl.SoftwareDebugFlagsLock)
            {
                // The action runs while the lock is held, so other threads calling these methods
                // wait until it returns. The same thread can re-enter because Monitor locks are
                // reentrant.
                impl.AssumeSet(key, action);
            }
        }

        /// <summary>
        /// Enables the global debug flags to use the values stored in the
        /// registry.
        ///
        /// Turn on flags for testing - Achieved by a switch in the registry
        /// Respond to returned values                 - in code
        /// In production, turn off the values
        ///     however leave the code for possible deploy situations
        /// </summary>
        public static void UseRegistryDebugFlags(BaseRegistryStorage registryStorage = null)
        {
            lock (DebugFlagsCtrl.SoftwareDebugFlagsLock)
            {
                // A null storage falls back to a new BaseRegistryStorage built with null.
                DebugFlagsCtrl.impl = new RegistryDebugFlags((registryStorage ?? new BaseRegistryStorage(null)), true);
            }
        }

        public static void UseRegistryDebugFlags(RegistryDebugFlags registryDebugFlags)
        {
            lock (DebugFlagsCtrl.SoftwareDebugFlagsLock)
            {
                DebugFlagsCtrl.impl = registryDebugFlags;
            }
        }

        public static void UseAllSet(bool staticValue)
        {
            lock (DebugFlagsCtrl.SoftwareDebugFlagsLock)
            {
                DebugFlagsCtrl.impl = new StaticDebugFlags(staticValue);
            }
        }

        /// <summary>
        /// Generalized method to time the execution of a method.  Invoke
        /// allows you to call 'TimeIt' and pass it the code you want it to 
        /// run against.  If you want to collect the results of the timing
        /// exercise, please invoke the 'resultMethod' delegte parameter
        /// </summary>
        /// <param name="action">Action (code) to time</param>
        /// <param name="resultMethod">Output method to collect the timing result</param>
        public static void TimeIt(Action action, Action<Stopwatch> resultMethod)
        {
            bool debugFlag = false;

            // Check to see if the timing flag is set.
            lock (SoftwareDebugFlagsLock)
            {
                // Only the flag read is locked. The timed action runs outside the lock, so a
                // switch of implementation during the run does not change this call.
                debugFlag = impl.IsSet(CommonHeimdalData.Registry.TimingDebugKey);
            }

            if (debugFlag)
            {
                Stopwatch sw = Stopwatch.StartNew();
                action();
                sw.Stop();
                // resultMethod is called only when the timing flag is set. Otherwise it is never
                // invoked, so callers cannot rely on receiving a Stopwatch.
                resultMethod(sw);
            }
            else
            {
                action();
            }
        }

        public static bool IsSet(string key)
        {
            return impl.IsSet(key);
        }

        public static void Override(string key, bool? val)
        {
            lock (DebugFlagsCtrl.SoftwareDebugFlagsLock)
            {
                // The override applies to the current implementation only. A later Reset,
                // UseAllSet or UseRegistryDebugFlags replaces it and the override is lost.
                impl.Override(key, val);
            }
        }
    }
}
