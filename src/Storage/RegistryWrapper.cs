/*
 * Adapts Microsoft.Win32.RegistryKey to IRegistryKey by passing each member through to the wrapped
 * key. The Using* helpers open a subkey (read) or open or create it (write), hand a wrapper to a
 * callback, and dispose the underlying key when the callback returns. The wrapper given to a
 * callback must not be used after the callback ends. The void overloads run through the generic
 * ones, returning string.Empty as a placeholder result.
 */
using System;
using System.Linq;
using log4net;
using Microsoft.Win32;
namespace Belrabex.Utilities.Storage
{
    public class RegistryWrapper : IRegistryKey
    {
        private static readonly ILog Log = LogManager.GetLogger(typeof(RegistryWrapper));
        private readonly RegistryKey _rootRegistryKey;
        public RegistryWrapper(RegistryKey regKey)
        {
            _rootRegistryKey = regKey;
        }
        #region Implementation of IRegistryKey
        public IRegistryKey OpenSubKey(string name)
        {
            // RegistryKey.OpenSubKey returns null for a missing subkey, and the null is still
            // wrapped. The failure shows only later, as a NullReferenceException from any member
            // except ToString.
            var rootkey = _rootRegistryKey.OpenSubKey(name);
            return new RegistryWrapper(rootkey);
        }
        public object GetValue(string name)
        {
            return _rootRegistryKey.GetValue(name);
        }
        public void SetValue(string key, object value)
        {
            _rootRegistryKey.SetValue(key, value);
        }
        public void UsingWritableSubKey(string key, Action<IRegistryKey> action, Action<string> nullAction = null)
        {
            // The second lambda is always passed and is never null. So when the subkey comes back
            // null, the generic overload calls it instead of action: action is skipped, and the
            // caller's nullAction runs only if one was given.
            UsingWritableSubKey<string>(key, skey =>
            {
                action.Invoke(skey);
                return string.Empty;
            }
            , skey =>
            {
                if (null != nullAction)
                    nullAction.Invoke(skey);
                return string.Empty;
            });
        }
        public T UsingWritableSubKey<T>(string key, Func<IRegistryKey, T> action, Func<string, T> nullAction = null)
        {
            // CreateSubKey opens an existing key or creates it, writable. If it yields null and no
            // nullAction was given, action still receives a wrapper around null, whose members
            // throw. With a nullAction, that handler's result is logged as a warning and returned.
            using (var subKey = _rootRegistryKey.CreateSubKey(key))
            {
                if (null != subKey || null == nullAction) return action.Invoke(new RegistryWrapper(subKey));
                var retObj = nullAction.Invoke(key);
                Log.WarnFormat("Tried To Create SubKey {0} Under {1}, But Got Back A Null And A nullAction Was Provided, returning: {2}", key, _rootRegistryKey.Name, retObj);
                return retObj;
            }
        }
        public void UsingReadableSubkey(string key, Action<IRegistryKey> action, Action<string> nullAction = null)
        {
            UsingReadableSubkey<string>(key, skey =>
            {
                action.Invoke(skey);
                return string.Empty;
            }
            , skey =>
            {
                if (null != nullAction)
                    nullAction.Invoke(skey);
                return string.Empty;
            });
        }
        public T UsingReadableSubkey<T>(string key, Func<IRegistryKey, T> action, Func<string, T> nullAction = null)
        {
            // Opens read-only, so SetValue on the wrapper passed to action throws. Unlike the
            // writable form, a missing subkey with no nullAction passes null itself to action, not
            // a wrapper.
            using (var subKey = _rootRegistryKey.OpenSubKey(key))
            {
                if (null != subKey || null == nullAction) return action.Invoke(subKey == null ? null : new RegistryWrapper(subKey));
                var retObj = nullAction.Invoke(key);
                return retObj;
            }
        }
        public string[] GetValueNames()
        {
            return _rootRegistryKey.GetValueNames();
        }
        public string[] GetSubKeyNames()
        {
            return _rootRegistryKey.GetSubKeyNames();
        }
        public void DeleteSubKey(string s)
        {
            // Throws if the subkey still has child keys; DeleteSubKeyTree below removes the subkey
            // with all its children.
            _rootRegistryKey.DeleteSubKey(s);
        }
        public string Name { get { return _rootRegistryKey.Name; } }
        public void DeleteSubKeyTree(string key)
        {
            _rootRegistryKey.DeleteSubKeyTree(key);
        }
        public override string ToString()
        {
            // Unlike the other members this checks for a wrapped null key, printing "NULL" instead
            // of throwing.
            return base.ToString() + " Wrapping Registry: " +
            (_rootRegistryKey == null ? "NULL" : _rootRegistryKey.Name + " ValueNames: " +
            string.Join("|", _rootRegistryKey.GetValueNames()));
        }
        #endregion
    }
}
