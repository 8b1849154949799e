namespace Belrabex.Utilities.Licensing
{
    /// <summary>
    /// The features a licence can grant.
    /// </summary>
    public enum Features
    {
        MalwareDetection,
        Patching,
        SecDns,
        LogForwarding,
        Beta
    }

    /// <summary>
    /// What the blackboard holds about a feature.
    /// </summary>
    public enum FeatureAspect
    {
        LicenseAvailable
    }

    public enum LicenseTypes
    {
        Free,
        Pro,
        Corp,
        Error
    }

    public enum RegisterLicenseReturnCode
    {
    }
}
