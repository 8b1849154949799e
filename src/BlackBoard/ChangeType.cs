namespace Belrabex.Utilities.BlackBoard
{
    /// <summary>
    /// What happened to a blackboard value: it was set for the first time, changed, or removed.
    /// </summary>
    public enum ChangeType
    {
        Create,
        Update,
        Delete
    }

    /// <summary>
    /// Called with the change, the previous value and the new value of a subscribed key.
    /// </summary>
    public delegate void BlackboardSubscriptionChanged<T>(ChangeType ct, T old, T value);
}
