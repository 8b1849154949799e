/*
 * Resolves a reference-type setting from three sources held on a blackboard: a user value, a
 * policy value and a fallback used when no policy is defined. The constructor subscribes to each
 * source's aspect, and the handlers cache incoming values in the matching fields. The setters
 * write to the blackboard, not to the fields, and reads pick from the cached fields, where null
 * means a source is not set.
 */
using System;
using System.Collections.Generic;
using Belrabex.Utilities.BlackBoard;
using Belrabex.Utilities.Configuration;

namespace Belrabex.Utilities.Policy
{
    public class ReferenceTypePolicySetting<T> : PolicySetting<T>
        where T : class
    {
        protected T _uservalue;
        protected T _policyvalue;

        protected T _policynotdefinedvalue;

        public ReferenceTypePolicySetting(StringKey k, T policynotdefined, IBlackBoard blackBoard, List<Func<T, bool>> constraints = null) : base(k, blackBoard, constraints)
        {
            // The fallback is set directly from the argument, so it exists before any blackboard
            // update arrives.
            _policynotdefinedvalue = WithinConstraints(policynotdefined);
            Blackboard.Subscribe<T>(Key.PolicyAspect(PolicyAspect.PolicyValue), (a, old, val) => _policyvalue = WithinConstraints(val));
            Blackboard.Subscribe<T>(Key.PolicyAspect(PolicyAspect.PolicyNotDefinedValue), (a, old, val) => _policynotdefinedvalue = WithinConstraints(val));
            Blackboard.Subscribe<T>(Key.PolicyAspect(PolicyAspect.UserValueRead), (a, old, val) => _uservalue = WithinConstraints(val));
            SetupBlackboardEvents();
        }

        public override T GetValue()
        {
            // A user value wins only when the setting is Writable. Next comes a policy value, used
            // only while LicenseFeatureAvailable. Otherwise the fallback is returned, and it can
            // be null, since this path does not throw. Example: not Writable, user "a", policy
            // "b", feature available gives "b".
            if (Writable && _uservalue != null)
            {
                return _uservalue;
            }
            if (_policyvalue != null && LicenseFeatureAvailable)
            {
                return _policyvalue;
            }
            return _policynotdefinedvalue;
        }

        /// <summary>
        /// Ignores the user value and the license check, and throws NoPolicySettingException only
        /// when neither a policy value nor a fallback is set.
        /// </summary>
        public override T GetDefaultValue()
        {
            if (_policyvalue != null)
            {
                return _policyvalue;
            }
            if (_policynotdefinedvalue != null)
            {
                return _policynotdefinedvalue;
            }
            throw new NoPolicySettingException(Key.ToString());
        }

        public override T PolicyNotDefinedValue
        {
            get
            {
                if (_policynotdefinedvalue != null)
                {
                    return _policynotdefinedvalue;
                }
                throw new NoPolicySettingException(Key.ToString());
            }
        }

        public override void SetValue(T value)
        {
            if (!Writable)
            {
                throw new PolicyValueNotWritableException(string.Format("The policy {0} is not user writable.", Key));
            }
            // This writes to UserValueWrite, so it does not pass through the UserValueRead handler
            // that fills _uservalue; SetUserValue writes to that aspect.
            Blackboard.SetValue(Key.PolicyAspect(PolicyAspect.UserValueWrite), WithinConstraints(value));
            Commit();
        }

        public override void SetPolicyValue(T val)
        {
            Blackboard.SetValue(Key.PolicyAspect(PolicyAspect.PolicyValue), WithinConstraints(val));
        }

        public override void SetPolicyNotDefinedValue(T val)
        {
            Blackboard.SetValue(Key.PolicyAspect(PolicyAspect.PolicyNotDefinedValue), WithinConstraints(val));
        }

        public override void SetUserValue(T val)
        {
            Blackboard.SetValue(Key.PolicyAspect(PolicyAspect.UserValueRead), WithinConstraints(val));
        }
    }
}
