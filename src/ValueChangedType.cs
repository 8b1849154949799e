namespace Belrabex.Utilities
{
    /// <summary>
    /// The kind of change that ValueChangedEventArgs reports.
    /// </summary>
    public enum ValueChangedType
    {
    }
}
