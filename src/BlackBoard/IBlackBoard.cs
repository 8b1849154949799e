namespace Belrabex.Utilities.BlackBoard
{
    /// <summary>
    /// Typed values by key, shared by the in-process board and the service proxy.
    /// </summary>
    public interface IBlackBoard
    {
        void Subscribe<T>(BBKey key, BlackboardSubscriptionChanged<T> action);

        void SetValue<T>(BBKey key, T value);

        void RemoveValue<T>(BBKey key);

        void Unsubscribe<T>(BlackboardSubscriptionChanged<T> action);
    }

    /// <summary>
    /// Marks the board that holds the values itself, behind the blackboard service.
    /// </summary>
    public interface IBlackBoardBackend
    {
    }
}
