namespace Belrabex.Utilities
{
    /// <summary>
    /// Where the SecDNS service and its clients share data in the registry: the debug flags key is
    /// RegKeyPath + "DebugFlags", and the DNS cache the service writes is the ConstKeyDnsApiCache
    /// subkey.
    /// </summary>
    public static class SecdnsInteraction
    {
        public const string RegKeyPath = CommonHeimdalData.Registry.ConfigurationKey + @"\";

        public const string ConstKeyDnsApiCache = "DnsApiCache";
    }
}
