/*
 * Holds one value of type T per blackboard key and calls subscribed delegates when a key's value
 * is created, updated or deleted. Each write takes one lock to update the value dictionary and
 * copy the key's subscriber list. The lock is then released and the copy is invoked, so callbacks
 * may subscribe or unsubscribe without disturbing the loop. Subscribe hands back an UnsubscribeKey
 * mapped to a closure that removes that delegate, which Unsubscribe later runs, and
 * SeedAndSubscribe joins a first write with a subscription.
 */
namespace Belrabex.Utilities.BlackBoard
{
    using System;
    using System.Collections.Generic;
    using System.Diagnostics;
    using System.Linq;

    using static Belrabex.Utilities.CommonHeimdalData;

    using Belrabex.Utilities.Configuration.DebugFlags;

    using log4net;

    internal class GenericBlackboard<T> : BaseBlackboard
    {
        /// <summary>
        /// One logger per closed generic type, named from T, so lines from blackboards of different
        /// value types are told apart.
        /// </summary>
        private static readonly ILog log = LogManager.GetLogger("BlackboardOf" + typeof(T) + "Class");

        private readonly Dictionary<BBKey, T> values = new Dictionary<BBKey, T>();

        /// <summary>
        /// Per key, the delegates to call on change, in subscription order; a list may stay empty
        /// after all its delegates leave.
        /// </summary>
        private readonly Dictionary<BBKey, List<BlackboardSubscriptionChanged<T>>> subscribers = new Dictionary<BBKey, List<BlackboardSubscriptionChanged<T>>>();

        private readonly object threadsafelock = new object();

        /// <summary>
        /// Maps each handed-out token to the closure that removes its delegate; the entry is
        /// dropped once the token is used.
        /// </summary>
        private readonly Dictionary<UnsubscribeKey, Action> unsubscribeMap = new Dictionary<UnsubscribeKey, Action>();

        public UnsubscribeKey Subscribe(BBKey key, BlackboardSubscriptionChanged<T> action, bool pushContainingKey = true)
        {
            bool pushActionValue;
            T currentValue = default(T);
            UnsubscribeKey unsubscribeKey;
            lock (this.threadsafelock)
            {
                this.EnsureKey(key);
                this.subscribers[key].Add(action);
                if (pushContainingKey && this.values.ContainsKey(key))
                {
                    pushActionValue = true;
                    currentValue = this.values[key];
                }
                else
                {
                    pushActionValue = false;
                }

                unsubscribeKey = new UnsubscribeKey();
                // The closure removes only the first matching entry, so a delegate subscribed
                // twice to one key needs both tokens to leave fully.
                this.unsubscribeMap[unsubscribeKey] = () => this.subscribers[key].Remove(action);
            }

            if (pushActionValue)
            {
                // Invoked after the lock is released so a slow callback does not block other
                // threads using the blackboard; the value pushed is the one read under the lock.
                action(ChangeType.Create, default(T), currentValue);
            }

            return unsubscribeKey;
        }

        /// <summary>
        /// Callers hold the lock; an existing list is never replaced, so present subscribers are
        /// kept.
        /// </summary>
        private void EnsureKey(BBKey a)
        {
            if (!this.subscribers.ContainsKey(a))
            {
                this.subscribers[a] = new List<BlackboardSubscriptionChanged<T>>();
            }
        }

        public void RemoveValue(BBKey key)
        {
            T value;
            List<BlackboardSubscriptionChanged<T>> subs;
            lock (this.threadsafelock)
            {
                // Throws KeyNotFoundException when the key holds no value, before anything is
                // removed or anyone is told.
                value = this.values[key];
                this.values.Remove(key);
                subs = this.RetrieveSubs(key);
            }

            // Subscribers get Delete with the removed value as old and default(T) as new.
            this.InvokeSub(key, ChangeType.Delete, value, default(T), subs);
        }

        /// <summary>
        /// Calls each delegate in order on the calling thread; if one throws, the later ones and
        /// the timing log are skipped.
        /// </summary>
        private void InvokeSub(BBKey a, ChangeType t, T old, T value, List<BlackboardSubscriptionChanged<T>> subs)
        {
            var stopWatch = Stopwatch.StartNew();
            foreach (var sub in subs)
            {
                sub(t, old, value);
            }

            stopWatch.Stop();
            // The timing line is logged only when the timing debug flag is set; it reports the
            // number of subscribers just invoked.
            DebugFlagsCtrl.AssumeSet(
                Registry.TimingDebugKey, 
                () =>
                    {
                    log.DebugFormat("{0} on {1} {2} has {3} subscribers and the current value is {4}", stopWatch.Elapsed, a, t, subs.Count, value);
                });
        }

        private List<BlackboardSubscriptionChanged<T>> RetrieveSubs(BBKey a)
        {
            // Must run under the lock; a key with no subscribers yields an empty copy and gains an
            // empty list.
            this.EnsureKey(a);
            List<BlackboardSubscriptionChanged<T>> subList = this.subscribers[a];
            return subList.ToList(); // created a copy so delegates can unsubscribe
        }

        public void SetValue(BBKey key, T value)
        {
            ChangeType changeType = ChangeType.Create;
            
            T oldValue = default(T);
            bool invokeAction = true;
            List<BlackboardSubscriptionChanged<T>> subs;
            lock (this.threadsafelock)
            {
                if (this.values.ContainsKey(key))
                {
                    changeType = ChangeType.Update;
                    oldValue = this.values[key];
                    // Uses object.Equals, so storing 5 over 5 writes the value again but notifies
                    // nobody; for a reference type without its own Equals only the same instance
                    // counts as equal.
                    if (Equals(oldValue, value))
                    {
                        invokeAction = false;
                    }
                }

                this.values[key] = value;
                subs = this.RetrieveSubs(key);
            }

            if (invokeAction)
            {
                this.InvokeSub(key, changeType, oldValue, value, subs);
            }
        }

        /// <summary>
        /// Stores the seed only when the key has no value yet; in that case the subscriber is not
        /// pushed the seed, while the key's other subscribers are told of it.
        /// </summary>
        public UnsubscribeKey SeedAndSubscribe(BBKey key, T seed, BlackboardSubscriptionChanged<T> action)
        {
            T value = seed;
            bool doSetValue = false;
            List<BlackboardSubscriptionChanged<T>> subs = null;
            UnsubscribeKey unsubscribeKey = null;
            lock (this.threadsafelock)
            {
                if (!this.values.ContainsKey(key))
                {
                    doSetValue = true;
                    // The seed is stored and the subscriber added under one lock, so no newer value
                    // is overwritten and no later change is missed.
                    this.values[key] = value;
                    // The copy is taken before the new delegate is added, so only the key's
                    // earlier subscribers get the Create below.
                    subs = this.RetrieveSubs(key);
                    // The nested Subscribe re-enters the lock, which a Monitor allows on the same
                    // thread; pushContainingKey is false, so the new delegate is not handed the
                    // seed.
                    unsubscribeKey = this.Subscribe(key, action, false);
                }
                else
                {
                    log.DebugFormat("Attempting to set {0} with seed {1} but this value has already been set or a subscriber has already set it. Ignoring the seed.", key, seed);
                    doSetValue = false;
                }
            }

            if (doSetValue)
            {
                this.InvokeSub(key, ChangeType.Create, default(T), value, subs);
                return unsubscribeKey;
            }

            // Here doSetValue is false, so the subscription pushes whatever value is stored at
            // that moment as a Create.
            return this.Subscribe(key, action, !doSetValue);
        }

        /// <summary>
        /// A token used twice or never issued is ignored unless throwOnMissing is set, in which
        /// case an ArgumentOutOfRangeException names it.
        /// </summary>
        public override void Unsubscribe(UnsubscribeKey unsub, bool throwOnMissing = false)
        {
            lock (this.threadsafelock)
            {
                if (this.unsubscribeMap.ContainsKey(unsub))
                {
                    this.unsubscribeMap[unsub]();
                    this.unsubscribeMap.Remove(unsub);
                }
                else
                {
                    if (throwOnMissing)
                    {
                        throw new ArgumentOutOfRangeException("unsub", "Unable to find a subscription mapping for " + unsub);
                    }
                }
            }
        }

        internal override bool ContainsKey(BBKey key)
        {
            // Checks stored values only; a key with subscribers but no value gives false.
            return this.values.ContainsKey(key);
        }

        public void Unsubscribe(BlackboardSubscriptionChanged<T> action)
        {
            lock (this.threadsafelock)
            {
                // Removes every occurrence of the delegate from every key; its tokens stay in
                // unsubscribeMap, and running one later finds nothing to remove.
                foreach (var b in this.subscribers.Select(kv => new { K = kv.Key, V = kv.Value }).ToList().Where(b => b.V.Contains(action)))
                {
                    this.subscribers[b.K].RemoveAll(a => a.Equals(action));
                }
            }
        }

        private void ActionSub(BBKey a, ChangeType t, T old, T value)
        {
            List<BlackboardSubscriptionChanged<T>> subs;
            lock (this.threadsafelock)
            {
                this.EnsureKey(a);
                List<BlackboardSubscriptionChanged<T>> subList = this.subscribers[a];
                subs = subList.ToList(); // created a copy so delegates can unsubscribe
            }

            this.InvokeSub(a, t, old, value, subs);
        }
    }
}
