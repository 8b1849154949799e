/*
 * Answers debug-flag queries from a dictionary kept by a DebugFlagsValueMonitor built over
 * registry storage, with the base class's WithOverrides hook checked first. Both public
 * constructors chain to the private one, then build the monitor and start it right away. IsSet and
 * AssumeSet first call WithOverrides with false and then with true, to tell a flag forced on or
 * forced off apart from one that must be read from the monitored dictionary.
 */
namespace Belrabex.Utilities.Configuration.DebugFlags
{
    using System;
    using System.Collections.Generic;

    using Belrabex.Utilities.Storage;

    public class RegistryDebugFlags : BaseDebugFlags
    {
        private readonly BaseRegistryStorage registryStorage;
        
        private readonly ValueMonitor<IDictionary<string, bool>> debugFlagsMonitor;

        // ReSharper disable once InconsistentNaming
        private readonly TimeSpan TimingDefaultDueTime;

        /// <summary>
        /// Sets the storage and the one-minute TimeSpan first, because both public constructors
        /// read these fields when they build the monitor.
        /// </summary>
        private RegistryDebugFlags(BaseRegistryStorage registryStorage)
        {
            this.TimingDefaultDueTime = TimeSpan.FromMinutes(1);
            this.registryStorage = registryStorage;
        }

        public RegistryDebugFlags(BaseRegistryStorage registryStorage, TimeSpan initialDueTime = default(TimeSpan))
            : this(registryStorage)
        {
            this.debugFlagsMonitor = new DebugFlagsValueMonitor(this.registryStorage, this.TimingDefaultDueTime, initialDueTime);
            this.StartupDebugFlagsMonitor();
        }

        public RegistryDebugFlags(BaseRegistryStorage registryStorage, bool runOnInit = true)
            : this(registryStorage)
        {
            this.debugFlagsMonitor = new DebugFlagsValueMonitor(this.registryStorage, this.TimingDefaultDueTime, runOnInit);
            this.StartupDebugFlagsMonitor();
        }

        private void StartupDebugFlagsMonitor()
        {
            this.debugFlagsMonitor.Start();
        }

        public override void AssumeSet(string key, Action action)
        {
            // A true result when passing false is treated as forced on, so the action runs without
            // consulting the monitor.
            if (this.WithOverrides(key, false))
            {
                action();
                return;
            }

            // A false result when passing true is treated as forced off.
            if (!this.WithOverrides(key, true))
            {
                return;
            }

            // Until the monitor has read a value, the action is skipped.
            if (!this.debugFlagsMonitor.HasValue())
            {
                return;
            }

            var debugFlags = this.debugFlagsMonitor.CurrentValue();
            if (debugFlags.ContainsKey(key) && debugFlags[key])
            {
                action();
            }
        }

        public override bool IsSet(string key)
        {
            if (this.WithOverrides(key, false))
            {
                return true;
            }

            if (!this.WithOverrides(key, true))
            {
                return false;
            }

            if (!this.debugFlagsMonitor.HasValue())
            {
                return this.WithOverrides(key, false);
            }

            var debugFlags = this.debugFlagsMonitor.CurrentValue();

            // A missing key counts as false, and that value still goes through WithOverrides as
            // the default.
            return this.WithOverrides(key, debugFlags.ContainsKey(key) && debugFlags[key]);
        }
    }
}
