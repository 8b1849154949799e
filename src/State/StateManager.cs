using System;
using System.Collections.Generic;
using System.Linq;
using Belrabex.Utilities.BlackBoard;

namespace Belrabex.Utilities.State
{
    /// <summary>
    /// Represents an entry in the state model
    /// </summary>
    public class StateEntry
    {
        private readonly List<Func<bool>> checkstate;
        private bool? state;
        private readonly Action<bool?, bool> action;

        /// <summary>
        /// Create an instance of the class
        /// </summary>
        /// <param name="stateCheck">Method that evaluates the current state</param>
        /// <param name="changeAction">Method that executes if a state change is discovered</param>
        /// <param name="initialState">Initial state</param>
        public StateEntry(List<Func<bool>> stateCheck, Action<bool?, bool> changeAction, bool? initialState = null)
        {
            checkstate = stateCheck;
            action = changeAction;
            state = initialState;
        }

        /// <summary>
        /// Verify if the state changed - if it did change the action will execute
        /// </summary>
        public void Verify()
        {
            // All over an empty list is true, so an entry with no conditions evaluates true.
            // Evaluation stops at the first false.
            bool rs = checkstate.All(s => s());
            // A null state makes the first Verify always run the action, with oldState null.
            if (state.HasValue && state.Value == rs) return; //If blank it is intended to run the first time the verification is executed
            var oldState = state;
            // State is stored before the action runs, so if the action triggers another check,
            // this entry does not fire again for the same result.
            state = rs;
            action(oldState, rs);
        }
    }

    /// <summary>
    /// Manages a state-model 
    /// </summary>
    public class StateManager
    {
        private readonly List<StateEntry> stateCheckMap;
        private readonly Dictionary<string, bool> currentState;

        private readonly bool initialState;

        /// <summary>
        /// Create the state-manager with an initial state
        /// </summary>
        /// <param name="initialState"></param>
        public StateManager(bool initialState = false)
        {
            this.stateCheckMap = new List<StateEntry>();
            this.currentState = new Dictionary<string, bool>();
            this.initialState = initialState;
        }

        /// <summary>
        /// Update a state key with a new value and enforce state-manager to evaluate if a state changed
        /// </summary>
        /// <param name="key"></param>
        /// <param name="value"></param>
        public void UpdateValue(string key, bool value)
        {
            // Every update re-verifies every entry. Entries whose result is unchanged do nothing.
            currentState[key] = value;
            CheckStates();
        }

        /// <summary>
        /// Add a state to be managed by the state manager
        /// </summary>
        /// <param name="conditions"></param>
        /// <param name="action"></param>
        public void AddState(List<BBKeyCondition> conditions, Action<bool?, bool> action)
        {
            List<Func<bool>> funcs = new List<Func<bool>>();
            foreach (var condition in conditions)
            {
                Func<bool> lookupFunction;
                if (condition.ExplicitlyDefined)
                {
                    lookupFunction = () =>
                        {
                            var resultMaybe = this.GetValueMaybe(condition.Key.ToString());
                            // A missing key returns Not, and the wrapper below negates it whenever
                            // Not is set. So a missing explicit key always evaluates false.
                            return !resultMaybe.HasValue ? condition.Not : resultMaybe.Value;
                        };
                }
                else
                {
                    // A key never updated falls back to the manager's initialState.
                    lookupFunction = () => this.GetValue(condition.Key.ToString());
                }
                funcs.Add(() => condition.Not ? !lookupFunction() : lookupFunction());
            }

            // The new entry is checked immediately, so its action runs once here with oldState
            // null.
            stateCheckMap.Add(new StateEntry(funcs, action));
            CheckStates();
        }

        private bool GetValue(string key)
        {
            return !currentState.ContainsKey(key) ? initialState : currentState[key];
        }

        private bool? GetValueMaybe(string key)
        {
            return !currentState.ContainsKey(key) ? null : new bool?(currentState[key]);
        }

        private void CheckStates()
        {
            foreach (var state in stateCheckMap)
            {
                state.Verify();
            }
        }

        public void AddStateAndWireSubscription(IBlackBoard blackBoard, List<BBKeyCondition> conditions, Action<bool?, bool> action)
        {
            foreach (var condition in conditions)
            {
                // Until the blackboard notifies a change, the key stays absent, so AddState's
                // immediate check uses the missing-key rules.
                blackBoard.Subscribe<bool>(condition.Key, (ct, old, value) => this.UpdateValue(condition.Key.ToString(), value));
            }
            AddState(conditions, action);
        }
    }

    /// <summary>
    /// Represents a condition state
    /// </summary>
    public class BBKeyCondition
    {
        public bool ExplicitlyDefined;
        public bool Not;
        public BBKey Key;

        public BBKeyCondition(BBKey key, bool not = false, bool explDef = false)
        {
            Key = key;
            Not = not;
            this.ExplicitlyDefined = explDef;
        }
    }
}
