namespace Belrabex.Utilities.Configuration.DebugFlags
{
    using System;

    /// <summary>
    /// A set of debug flags, each named by its full registry path.
    /// </summary>
    public interface IDebugFlags
    {
        void AssumeSet(string key, Action action);

        bool IsSet(string key);

        /// <summary>
        /// Fixes the flag to val whatever the set says; null drops the override.
        /// </summary>
        void Override(string key, bool? val);
    }
}
