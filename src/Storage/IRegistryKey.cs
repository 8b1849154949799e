/*
 * Puts a registry key behind an interface, so storage code can open subkeys, read, write and list
 * values, and delete keys without touching the concrete registry type.
 */
using System;

namespace Belrabex.Utilities.Storage
{
    /// <summary>
    /// A registry key as the storage classes use it; RegistryWrapper wraps a real RegistryKey.
    /// </summary>
    public interface IRegistryKey
    {
        IRegistryKey OpenSubKey(string name);

        object GetValue(string name);

        void SetValue(string key, object value);

        void UsingWritableSubKey(string key, Action<IRegistryKey> action, Action<string> nullAction = null);

        /// <summary>
        /// The generic forms return whatever action or nullAction returns. nullAction is optional
        /// and receives a string, not a key.
        /// </summary>
        T UsingWritableSubKey<T>(string key, Func<IRegistryKey, T> action, Func<string, T> nullAction = null);

        void UsingReadableSubkey(string key, Action<IRegistryKey> action, Action<string> nullAction = null);

        T UsingReadableSubkey<T>(string key, Func<IRegistryKey, T> action, Func<string, T> nullAction = null);

        string[] GetValueNames();

        string[] GetSubKeyNames();

        void DeleteSubKey(string s);

        string Name { get; }

        void DeleteSubKeyTree(string key);
    }
}
