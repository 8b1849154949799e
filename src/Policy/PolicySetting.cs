/*
 * Holds a typed policy value whose admin state lives on a shared blackboard. New picks a
 * reference-type or value-type subclass by reflection. After SetupBlackboardEvents runs,
 * blackboard subscriptions keep the writable flag and tooltip key current and turn each write to
 * the Changed aspect into OnChanged. Commit triggers that path by writing a fresh GUID under the
 * Changed aspect. DependsOn adds blackboard flags that must all be true before
 * LicenseFeatureAvailable, and so Writable, can be true. Convert and GetString translate between
 * stored forms and T.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Reflection;
using System.Runtime.CompilerServices;
using Belrabex.Utilities.BlackBoard;
using Belrabex.Utilities.Configuration;
using log4net;

namespace Belrabex.Utilities.Policy
{
    public class PolicyChangedEventArgs<T> : EventArgs
    {
        public PolicySetting<T> PolicySetting;
    }

    public abstract class PolicySetting<T> : IPolicySetting<T>, IPolicySettingAdmin<T>, IPolicyAdmin, IPolicy
    {
        private static readonly ILog Logger = LogManager.GetLogger(typeof(PolicySetting<>));

        protected readonly List<Func<T, bool>> _constraints;

        protected bool _writable;

        private StringKey _key;

        protected string Tooltiptextkey;

        protected IBlackBoard Blackboard;

        private event PolicyChangedEventHandler<T> Changed;

        public abstract T PolicyNotDefinedValue { get; }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public static IPolicySetting<T> New(StringKey keys, T policynotdefined, IBlackBoard blackBoard, List<Func<T, bool>> constraints = null)
        {
            // A class type such as string selects ReferenceTypePolicySetting<T>, and a struct type
            // such as int selects ValueTypePolicySetting<T>. The chosen type must have a
            // constructor with exactly the four parameter types below, or GetConstructor returns
            // null and the Invoke call fails.
            var baseType = typeof(T).IsClass ? typeof(ReferenceTypePolicySetting<>) : typeof(ValueTypePolicySetting<>);

            Type classType = baseType.MakeGenericType(typeof(T));

            var constructor = classType.GetConstructor(new[] { typeof(StringKey), typeof(T), typeof(IBlackBoard), typeof(List<Func<T, bool>>)});
            return (IPolicySetting<T>)constructor.Invoke(new object[] { keys, policynotdefined, blackBoard, constraints });
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public void OnChanged()
        {
            // The handler is copied to a local first so that an unsubscribe between the null check
            // and the call cannot leave a null to invoke.
            var handler = Changed;
            if (handler != null)
                handler(this, new PolicyChangedEventArgs<T> { PolicySetting = this });
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        protected PolicySetting()
        {
            _constraints = new List<Func<T, bool>>();
            _dependsOn = new Dictionary<BBKey, bool>();
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        protected PolicySetting(StringKey k, IBlackBoard blackBoard, List<Func<T, bool>> constraints = null)
        {
            _constraints = new List<Func<T, bool>>();
            _dependsOn = new Dictionary<BBKey, bool>();

            // A supplied list is kept by reference rather than copied, so later changes the caller
            // makes to it also change which values pass.
            if (constraints != null)
                _constraints = constraints;

            _key = k;

            // A null blackboard falls back to the process-wide instance.
            Blackboard = blackBoard ?? BlackBoard.BlackBoard.Instance;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        protected void SetupBlackboardEvents()
        {
            Blackboard.Subscribe<string>(_key.PolicyAspect(PolicyAspect.PolicySettingDisabledResourceKey), (type, old, val) => Tooltiptextkey = val);
            Blackboard.Subscribe<bool>(_key.PolicyAspect(PolicyAspect.Writable), (type, old, val) => _writable = val);
            // The new value itself is ignored, so any write to this aspect fires OnChanged.
            Blackboard.Subscribe<string>(_key.PolicyAspect(PolicyAspect.Changed), (type, old, val) => OnChanged());
        }

        public abstract T GetDefaultValue();

        private readonly Dictionary<BBKey, bool> _dependsOn;
        [MethodImpl(MethodImplOptions.NoInlining)]
        public void DependsOn(BBKey key)
        {
            // Add throws if the same key is registered twice. Each dependency starts as false, so
            // Writable stays false until the blackboard reports true for that key.
            _dependsOn.Add(key, false);
            Blackboard.Subscribe<bool>(key, (ct, old, val) =>
            {
                _dependsOn[key] = val;
                OnChanged();
            });
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public void Subscribe(PolicyChangedEventHandler<T> handler)
        {
            // The new handler is called at once with the current state before it joins the event,
            // so it never has to wait for a first change.
            handler(this, new PolicyChangedEventArgs<T> { PolicySetting = this });
            Changed += handler;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public void Unsubscribe(PolicyChangedEventHandler<T> handler)
        {
            Changed -= handler;
        }

        public StringKey Key
        {
            [MethodImpl(MethodImplOptions.NoInlining)] 
            get { return _key; }
        }

        public bool Writable
        {
            [MethodImpl(MethodImplOptions.NoInlining)] 
            get { return _writable && LicenseFeatureAvailable; }
        }

        public bool LicenseFeatureAvailable
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get { return _dependsOn.All(w => w.Value); }
        }

        public abstract void SetValue(T value);
        public abstract T GetValue();

        [MethodImpl(MethodImplOptions.NoInlining)]
        public void Commit()
        {
            // A new GUID makes each commit a distinct value, so it differs even when the policy
            // value itself did not change.
            Blackboard.SetValue(Key.PolicyAspect(PolicyAspect.Changed), Guid.NewGuid().ToString());
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public void SetWritable(bool val)
        {
            // This writes only to the blackboard, so _writable changes only when the subscription
            // from SetupBlackboardEvents delivers the value.
            Blackboard.SetValue(_key.PolicyAspect(PolicyAspect.Writable), val);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public void SetPolicyDisabledResourceKey(string val)
        {
            // Unlike SetWritable, this sets the field directly and writes nothing to the
            // blackboard.
            Tooltiptextkey = val;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        protected T WithinConstraints(T val)
        {
            var ret = val;
            var error = 0;
            // Each failed constraint logs once, with a counter starting at 0. If any constraint
            // fails the result is PolicyNotDefinedValue, and otherwise the input comes back
            // unchanged.
            foreach (var constraint in _constraints.Where(c => ! c(val)))
            {
                Logger.ErrorFormat("Policy {0} value {1} exceeds constraint, setting default value {2} (error #{3})", Key, val, PolicyNotDefinedValue, error);
                ret = PolicyNotDefinedValue;
                error++;
            }

            return ret;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public override string ToString()
        {
            return "Policy setting: " + Key;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public string GetToolTipTextKey()
        {
            return Tooltiptextkey;
        }

        public IPolicySettingAdmin<T> AdminView
        {
            [MethodImpl(MethodImplOptions.NoInlining)] 
            get { return this; }
        }
        
        public IPolicyAdmin BaseAdminView
        {
            [MethodImpl(MethodImplOptions.NoInlining)] 
            get { return this; }
        }

        public abstract void SetUserValue(T val);
        public abstract void SetPolicyValue(T val);
        public abstract void SetPolicyNotDefinedValue(T val);

        [MethodImpl(MethodImplOptions.NoInlining)]
        public T Convert(object o)
        {
            // Types are tried in order from the string form of o. A TimeSpan is read as
            // milliseconds, so "1500" gives 1.5 seconds. A type not listed throws
            // InvalidCastException.
            if (typeof(T) == typeof(string)) return (T)(object)o.ToString();
            if (typeof(T) == typeof(Int32)) return (T)(object)Int32.Parse(o.ToString());
            if (typeof(T) == typeof(bool)) return (T)(object)Boolean.Parse(o.ToString());
            if (typeof(T) == typeof(TimeSpan)) return (T)(object)TimeSpan.FromMilliseconds(Double.Parse(o.ToString()));
            if (typeof(T).IsEnum) return (T)Enum.Parse(typeof(T), o.ToString());
            if (typeof(T) == typeof(IPAddress)) return (T)(object)IPAddress.Parse(o.ToString());
            if (typeof(T) == typeof(ExceptionList) && o is System.Collections.IEnumerable)
                return (T)(object)ExceptionList.FromEnumerable(((o as object[]).Select(a => a.ToString())));

            throw new InvalidCastException("Cannot convert value to target type");
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public string GetString(T o)
        {
            // This is the inverse of Convert for TimeSpan: 00:00:01.5 becomes "1500".
            if (typeof (T) == typeof(TimeSpan))
                return TimeSpan.Parse(o.ToString()).TotalMilliseconds.ToString();
            if (typeof(T) == typeof(ExceptionList))
                return String.Join(",", o);
                
            return o.ToString();
        }
    }
}
