/*
 * Non-generic base that lets blackboards of different value types sit in one collection and be
 * unsubscribed or asked about a key without knowing their type.
 */
namespace Belrabex.Utilities.BlackBoard
{
    #region Ugly

    internal abstract class BaseBlackboard
    {
        #region Internal Methods

        public abstract void Unsubscribe(UnsubscribeKey unsubscribeKey, bool throwOnMissing = false);

        internal abstract bool ContainsKey(BBKey key);

        #endregion
    }

    #endregion
}
