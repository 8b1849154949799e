namespace Belrabex.Utilities.Configuration.DebugFlags
{
    using System;
    using System.Collections.Concurrent;

    /// <summary>
    /// Keeps the per-key overrides; the subclasses decide the value a flag has without one.
    /// </summary>
    public abstract class BaseDebugFlags : IDebugFlags
    {
        private readonly ConcurrentDictionary<string, bool> overrides = new ConcurrentDictionary<string, bool>();

        public abstract void AssumeSet(string key, Action action);

        public abstract bool IsSet(string key);

        public void Override(string key, bool? val)
        {
            if (val.HasValue)
            {
                this.overrides[key] = val.Value;
            }
            else
            {
                bool old;
                this.overrides.TryRemove(key, out old);
            }
        }

        /// <summary>
        /// The key's override where there is one, else value.
        /// </summary>
        protected bool WithOverrides(string key, bool value)
        {
            bool overridden;
            return this.overrides.TryGetValue(key, out overridden) ? overridden : value;
        }
    }
}
