namespace Belrabex.Utilities.Configuration
{
    /// <summary>
    /// The blackboard entries that one policy setting keeps under its key.
    /// </summary>
    public enum PolicyAspect
    {
        PolicyValue,
        PolicyNotDefinedValue,
        UserValueRead,
        UserValueWrite,
        Writable,
        Changed,
        PolicySettingDisabledResourceKey
    }

    /// <summary>
    /// Configuration value names; stored in the registry under their numbers.
    /// </summary>
    public enum Keys
    {
    }
}
