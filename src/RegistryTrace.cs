namespace Belrabex.Utilities
{
    using log4net;

    /// <summary>
    /// Trace of the registry matching in RegistryFunctions; lines are logged only while EnableTrace
    /// is set.
    /// </summary>
    public static class RegistryTrace
    {
        private static readonly ILog Log = LogManager.GetLogger(typeof(RegistryTrace));

        public static bool EnableTrace { get; set; }

        public static void WriteLine(string line)
        {
            if (EnableTrace)
            {
                Log.Debug(line);
            }
        }
    }
}
