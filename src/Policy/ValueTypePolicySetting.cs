/*
 * Resolves a value-type setting in the same way as the reference-type variant, but with nullable
 * fields, so null marks a source as not set. Blackboard subscriptions fill the fields and the
 * setters write to the blackboard. Unlike that variant, GetValue throws NoPolicySettingException
 * when no source supplies a value.
 */
using System;
using System.Collections.Generic;
using Belrabex.Utilities.BlackBoard;
using Belrabex.Utilities.Configuration;

namespace Belrabex.Utilities.Policy
{
    public class ValueTypePolicySetting<T> : PolicySetting<T>
        where T : struct
    {
        /// <summary>
        /// The nullable wrappers let an unset source be told apart from a real value such as zero
        /// or false.
        /// </summary>
        protected T? _uservalue;
        protected T? _policyvalue;

        protected T? _policynotdefinedvalue;

        public ValueTypePolicySetting(StringKey k, T policynotdefined, IBlackBoard blackBoard, List<Func<T, bool>> constraints = null) : base(k, blackBoard, constraints)
        {
            _policynotdefinedvalue = WithinConstraints(policynotdefined);
            Blackboard.Subscribe<T>(Key.PolicyAspect(PolicyAspect.PolicyValue), (a, old, val) => _policyvalue = WithinConstraints(val));
            Blackboard.Subscribe<T>(Key.PolicyAspect(PolicyAspect.PolicyNotDefinedValue), (a, old, val) => _policynotdefinedvalue = WithinConstraints(val));
            Blackboard.Subscribe<T>(Key.PolicyAspect(PolicyAspect.UserValueRead), (a, old, val) => _uservalue = WithinConstraints(val));
            SetupBlackboardEvents();
        }
        
        public override T PolicyNotDefinedValue
        {
            get
            {
                if (_policynotdefinedvalue != null)
                {
                    return _policynotdefinedvalue.Value;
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
            // Writes to UserValueWrite and then calls Commit; the cached user value is refreshed
            // only through the UserValueRead aspect, which SetUserValue sets.
            Blackboard.SetValue(Key.PolicyAspect(PolicyAspect.UserValueWrite), WithinConstraints(value));
            Commit();
        }

        public override T GetValue()
        {
            // The order is a Writable user value, then a licensed policy value, then the fallback.
            // Example: Writable, user 5, policy 7 gives 5. If not Writable, it gives 7 when the
            // feature is available and otherwise the fallback.
            if (Writable && _uservalue != null)
            {
                return _uservalue.Value;
            }
            if (_policyvalue != null && LicenseFeatureAvailable)
            {
                return _policyvalue.Value;
            }
            if (_policynotdefinedvalue != null)
            {
                return _policynotdefinedvalue.Value;
            }
            // Reached only when all three sources are unset.
            throw new NoPolicySettingException(Key.ToString());
        }

        public override T GetDefaultValue()
        {
            if (_policyvalue != null)
            {
                return _policyvalue.Value;
            }
            if (_policynotdefinedvalue != null)
            {
                return _policynotdefinedvalue.Value;
            }
            throw new NoPolicySettingException(Key.ToString());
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
