/*
 * Checks the in-process blackboard. The tests show that keys match whatever their case, and that
 * subscribers hear Create, Update and Delete with the old and the new value. They also show that
 * subscribing to a key that already holds a value pushes that value at once, that setting an equal
 * value stays silent, and that a subscription ends both by its token and by its delegate. xunit
 * builds a new instance for each test, so each test starts with an empty board and an empty list
 * of seen notices.
 */
using System;
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using Belrabex.Utilities.BlackBoard;
using Belrabex.Utilities.Configuration;
using Belrabex.Utilities.Licensing;
using Xunit;

namespace Belrabex.Utilities.Tests
{
    public class BlackBoardTests
    {
        private readonly BlackBoard.BlackBoard board = new BlackBoard.BlackBoard();

        private readonly List<string> seen = new List<string>();

        /// <summary>
        /// Each notice is written as change:old&gt;value. A default int shows as 0, and a null
        /// string shows as nothing.
        /// </summary>
        private void Record<T>(ChangeType ct, T old, T value)
        {
            seen.Add(ct + ":" + old + ">" + value);
        }

        [Fact]
        public void SubscribersSeeCreateUpdateAndDeleteUnderEqualKeys()
        {
            IBlackBoard bb = board;
            bb.Subscribe<int>(new StringKey("Interval"), Record);
            bb.SetValue(new StringKey("interval"), 5);
            bb.SetValue(new StringKey("INTERVAL"), 6);
            bb.RemoveValue<int>(new StringKey("interval"));
            // A Delete reports the last value as old and the type's default as new, here 6 then 0.
            Assert.Equal(new[] { "Create:0>5", "Update:5>6", "Delete:6>0" }, seen);

            bb.Subscribe<bool>(Features.Beta.Aspect(FeatureAspect.LicenseAvailable), Record);
            bb.SetValue(Features.Beta.Aspect(FeatureAspect.LicenseAvailable), false);
            bb.Subscribe<string>(new StringKey("x").PolicyAspect(PolicyAspect.Changed), Record);
            bb.SetValue(new StringKey("X").PolicyAspect(PolicyAspect.Changed), "c");
            // The same key under another value type is another entry.
            bb.SetValue(new StringKey("interval"), "text");
            // Entries 3 and 4 are the two Creates. The bool shows False>False because the first
            // set is notified even when it equals the default. The string set under "interval"
            // adds nothing, because no string subscriber watches that key.
            Assert.Equal(new[] { "Create:False>False", "Create:>c" }, seen.GetRange(3, 2));
        }

        [Fact]
        public void SubscribingPushesTheCurrentValueAndEqualValuesAreNotNotified()
        {
            board.SetValue(new StringKey("k"), "a");
            board.Subscribe<string>(new StringKey("k"), Record);
            // This equals the stored "a", so no notice is sent. Only the push at subscribe and the
            // change to "b" are recorded.
            board.SetValue(new StringKey("k"), "a");
            board.SetValue(new StringKey("k"), "b");
            Assert.Equal(new[] { "Create:>a", "Update:a>b" }, seen);
        }

        [Fact]
        public void UnsubscribeByTokenAndByDelegateStopsNotices()
        {
            var key = new StringKey("k");
            // The returned token ends just this one subscription when passed to Unsubscribe.
            var token = board.SubscribeWithUnsubscribe<int>(key, (ct, o, v) => seen.Add("token " + v));
            BlackboardSubscriptionChanged<int> action = (ct, o, v) => seen.Add("delegate " + v);
            board.Subscribe(key, action);
            board.SetValue(key, 1);
            board.Unsubscribe(token);
            board.SetValue(key, 2);
            board.Unsubscribe(action);
            board.SetValue(key, 3);
            // Value 1 reached both subscribers, 2 reached only the delegate after the token was
            // used, and 3 reached neither.
            Assert.Equal(new[] { "token 1", "delegate 1", "delegate 2" }, seen);

            // A subscriber unsubscribed by its token is no longer held by the board.
            var subscriber = SubscribeAndUnsubscribe(key);
            // Collecting, running finalizers and collecting again leaves nothing alive that only
            // finalization kept, before the weak reference is checked.
            GC.Collect();
            GC.WaitForPendingFinalizers();
            GC.Collect();
            Assert.False(subscriber.IsAlive);
        }

        /// <summary>
        /// NoInlining keeps the list's strong references inside this frame. Once it returns, only
        /// the board could still hold the list.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private WeakReference SubscribeAndUnsubscribe(BBKey key)
        {
            var received = new List<int>();
            // The lambda captures received, so the board's hold on this subscription is the only
            // path that could keep the list alive.
            board.Unsubscribe(board.SubscribeWithUnsubscribe<int>(key, (ct, o, v) => received.Add(v)));
            return new WeakReference(received);
        }

        [Fact]
        public void SeedIsStoredOnlyWhenTheKeyHasNoValue()
        {
            board.SeedAndSubscribe<string>(new StringKey("a"), "seed", Record);
            board.SetValue(new StringKey("b"), "set");
            // "b" already holds "set", so the seed is not stored and the existing value is pushed
            // as a Create.
            board.SeedAndSubscribe<string>(new StringKey("b"), "seed", Record);
            board.SeedAndSubscribe<int>(new StringKey("c"), 7, Record);
            // A stored seed is not pushed to its own subscriber; an existing value is.
            Assert.Equal(new[] { "Create:>set" }, seen);
            board.Subscribe<string>(new StringKey("a"), Record);
            board.Subscribe<int>(new StringKey("c"), Record);
            // Later plain subscriptions to "a" and "c" get the stored seeds pushed as Creates,
            // with the default as old: nothing for the string and 0 for the int.
            Assert.Equal(new[] { "Create:>set", "Create:>seed", "Create:0>7" }, seen);

            // A subscriber that changes the seed when told of it: the new subscriber sees that change.
            board.Subscribe<string>(new StringKey("d"), (ct, o, v) => board.SetValue(new StringKey("d"), "fixed"));
            board.SeedAndSubscribe<string>(new StringKey("d"), "seed", Record);
            // The earlier subscriber on "d" hears of the seed and sets "fixed" in its handler. The
            // new subscriber's last notice is that update, from seed to fixed.
            Assert.Equal("Update:seed>fixed", seen[seen.Count - 1]);
        }
    }
}
