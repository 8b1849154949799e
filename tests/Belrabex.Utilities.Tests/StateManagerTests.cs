/*
 * Checks that AddStateAndWireSubscription combines a list of blackboard key conditions into one
 * boolean state and reports each change through a callback. Every Watch call records into the
 * shared changes list as "old>new". Wiring fires once with an empty old value, and after that the
 * callback fires only when the combined state flips.
 */
using System.Collections.Generic;
using Belrabex.Utilities.BlackBoard;
using Belrabex.Utilities.State;
using Xunit;

namespace Belrabex.Utilities.Tests
{
    public class StateManagerTests
    {
        private readonly BlackBoard.BlackBoard board = new BlackBoard.BlackBoard();

        private readonly List<string> changes = new List<string>();

        /// <summary>
        /// Each call makes its own StateManager, but all of them share board and changes.
        /// </summary>
        private void Watch(params BBKeyCondition[] conditions)
        {
            new StateManager().AddStateAndWireSubscription(board, new List<BBKeyCondition>(conditions),
                (old, now) => changes.Add(old + ">" + now));
        }

        [Fact]
        public void StateFollowsBlackboardConditions()
        {
            var running = new StringKey("running");
            var paused = new StringKey("paused");
            // Both conditions must hold. Trace: unset running gives False. Setting running gives
            // True, since unset paused counts as not paused. Pausing gives False, and unpausing
            // gives True again.
            Watch(running.AsCondition(), paused.Not());
            board.SetValue(running, true);
            board.SetValue(paused, true);
            board.SetValue(paused, false);
            Assert.Equal(new[] { ">False", "False>True", "True>False", "False>True" }, changes);
        }

        [Fact]
        public void ExplicitConditionsNeedTheKeyToBeSet()
        {
            var on = new StringKey("on");
            var off = new StringKey("off");
            Watch(on.AsCondition().Explicit());
            Watch(off.Explicit());
            Watch(new StringKey("unset").Not());
            // An unset key counts false for AsCondition().Explicit() and for Explicit(), but true for Not().
            Assert.Equal(new[] { ">False", ">False", ">True" }, changes);
            board.SetValue(on, true);
            // Explicit() on a key is not negated: a key set true makes it true.
            board.SetValue(off, true);
            Assert.Equal(new[] { ">False", ">False", ">True", "False>True", "False>True" }, changes);
        }
    }
}
