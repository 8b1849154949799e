namespace Belrabex.Utilities.Configuration.DebugFlags
{
    using System;
    using System.Collections.Generic;
    using System.Linq;

    using Belrabex.Utilities.Storage;

    /// <summary>
    /// Reads the registry debug flags every period. The registry holds each flag under its short
    /// name (D.UseTimingDebugging); the value of this monitor holds it under the full name that the
    /// callers ask for (CommonHeimdalData.Registry.TimingDebugKey). When D.SetAllTrue is on, every
    /// flag reads as on.
    /// </summary>
    public class DebugFlagsValueMonitor : ValueMonitor<IDictionary<string, bool>>
    {
        private readonly BaseRegistryStorage registryStorage;

        public DebugFlagsValueMonitor(BaseRegistryStorage registryStorage, TimeSpan period, TimeSpan initialDueTime)
            : base(period, initialDueTime)
        {
            this.registryStorage = registryStorage;
        }

        public DebugFlagsValueMonitor(BaseRegistryStorage registryStorage, TimeSpan period, bool runOnInit)
            : base(period, runOnInit)
        {
            this.registryStorage = registryStorage;
        }

        protected override IDictionary<string, bool> ReadValue()
        {
            var flags = this.registryStorage.GetDebugFlags().ToDictionary(
                kv => CommonHeimdalData.Registry.ConfigurationDebugFlagsKey + @"\" + kv.Key,
                kv => kv.Value);
            bool setAllTrue;
            return flags.TryGetValue(CommonHeimdalData.Registry.SetAllTrueDebugFlag, out setAllTrue) && setAllTrue
                ? new TrueDict()
                : flags;
        }
    }
}
