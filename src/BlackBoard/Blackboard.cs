/*
 * In-process blackboard that keeps one GenericBlackboard<T> per value type in a concurrent
 * dictionary keyed by Type, creating each on first use. Every typed operation fetches the
 * sub-blackboard for T and delegates to it, so values and subscriptions of different types stay
 * apart. Unsubscribing by key alone tries every sub-blackboard. A static instance is offered
 * through Instance, and the public constructor also allows separate blackboards.
 */
using System;
using System.Collections.Concurrent;
using Belrabex.Utilities.Configuration;
using Belrabex.Utilities.Licensing;

namespace Belrabex.Utilities.BlackBoard
{
    public class BlackBoard : IBlackBoardBackend, IBlackBoard
    {
        #region Members

        /// <summary>
        /// Type to the GenericBlackboard&lt;T&gt; for that type; stored through the non-generic
        /// base so all types share one map.
        /// </summary>
        private readonly ConcurrentDictionary<Type, BaseBlackboard> _svcBlackboards;

        #endregion

        #region Singleton

        private static readonly BlackBoard _instance;

        #endregion

        #region U.P.I

        public static BlackBoard Instance
        {
            get { return _instance; }
        }

        #endregion

        #region IBlackboard Overrides

        /// <summary>
        /// Returns the key from the sub-blackboard's Subscribe, which Unsubscribe later takes.
        /// </summary>
        public UnsubscribeKey SubscribeWithUnsubscribe<T>(BBKey key, BlackboardSubscriptionChanged<T> action)
        {
            var genericBlackboard = GetSvcSubBlackboard<T>();
            return DoSubscription(key, action, genericBlackboard);
        }

        private UnsubscribeKey DoSubscription<T>(BBKey a, BlackboardSubscriptionChanged<T> action,
                                                 GenericBlackboard<T> bb)
        {
            MaybeAssignDefault<T>(a);
            return bb.Subscribe(a, action, true);
        }

        private void MaybeAssignDefault<T>(BBKey a)
        {
        }

        /// <summary>
        /// A null seed means subscribe without seeding; otherwise the sub-blackboard seeds the key
        /// and subscribes.
        /// </summary>
        public UnsubscribeKey SeedAndSubscribe<T>(BBKey key, T seed, BlackboardSubscriptionChanged<T> action)
            where T : class
        {
            var genericBlackboard = GetSvcSubBlackboard<T>();
            MaybeAssignDefault<T>(key);
            if (seed == null)
            {
                return genericBlackboard.Subscribe(key, action, true);
            }
            return genericBlackboard.SeedAndSubscribe(key, seed, action);
        }

        /// <summary>
        /// The value-type overload uses a nullable seed so the same choice can be made: no value
        /// means plain subscription.
        /// </summary>
        public UnsubscribeKey SeedAndSubscribe<T>(BBKey key, T? seed, BlackboardSubscriptionChanged<T> action)
            where T : struct
        {
            var genericBlackboard = GetSvcSubBlackboard<T>();
            MaybeAssignDefault<T>(key);
            if (seed.HasValue)
            {
                return genericBlackboard.SeedAndSubscribe(key, seed.Value, action);
            }
            return genericBlackboard.Subscribe(key, action, true);
        }

        /// <summary>
        /// The unsubscribe key is discarded; such a subscription can be removed only by its action.
        /// </summary>
        public void Subscribe<T>(BBKey key, BlackboardSubscriptionChanged<T> action)
        {
            SubscribeWithUnsubscribe(key, action);
        }

        public void SetValue<T>(BBKey key, T value)
        {
            var genericBlackboard = GetSvcSubBlackboard<T>();
            genericBlackboard.SetValue(key, value);
        }

        public void RemoveValue<T>(BBKey key)
        {
            var genericBlackboard = GetSvcSubBlackboard<T>();
            genericBlackboard.RemoveValue(key);
        }

        /// <summary>
        /// Each sub-blackboard is called with throwOnMissing left false, so the sub-blackboards
        /// that do not hold this key ignore it.
        /// </summary>
        public void Unsubscribe(UnsubscribeKey unsubscribeKey)
        {
            foreach (var svcblackboard in _svcBlackboards.Values)
            {
                svcblackboard.Unsubscribe(unsubscribeKey);
            }
        }

        public void Unsubscribe<T>(UnsubscribeKey unsubscribeKey)
        {
            var genericBlackboard = GetSvcSubBlackboard<T>();
            genericBlackboard.Unsubscribe(unsubscribeKey, false);
        }

        public void Unsubscribe<T>(BlackboardSubscriptionChanged<T> action)
        {
            var bb = GetSvcSubBlackboard<T>();
            bb.Unsubscribe(action);
        }

        /// <summary>
        /// The entry stored for typeof(T) is always a GenericBlackboard&lt;T&gt;, so the cast
        /// holds; when several threads first ask for the same T at once, GetOrAdd returns the one
        /// stored instance to all of them.
        /// </summary>
        private GenericBlackboard<T> GetSvcSubBlackboard<T>()
        {
            var typeOfT = typeof (T);
            var svcBlackboard = _svcBlackboards.GetOrAdd(
                typeOfT, new GenericBlackboard<T>());

            return (GenericBlackboard<T>) svcBlackboard;
        }

        #endregion

        public BlackBoard()
        {
            _svcBlackboards = new ConcurrentDictionary<Type, BaseBlackboard>();
        }

        /// <summary>
        /// The static constructor creates Instance before the class is first used.
        /// </summary>
        static BlackBoard()
        {
            _instance = new BlackBoard();
        }
    }
}
