/*
 * Reads and writes configuration values in a "Configurations" subkey through the inherited
 * _registryLocalMachine wrapper, with each value named by the decimal number of a Keys member. A
 * lazily created shared instance uses the parameterless constructor, which passes null to the
 * base, and other callers can supply their own IRegistryKey. Every registry access goes through
 * callbacks that the base runs on an opened readable or writable subkey. The public methods log
 * failures or turn them into empty results or false instead of letting exceptions escape.
 */
using System;
using log4net;
using Belrabex.Utilities.Configuration;
using System.Reflection;

namespace Belrabex.Utilities.Storage
{
    /// <summary>
    /// Class that represents access to settings storage, post as registry storage
    /// </summary>
    public class ConfigurationRegistryStorage : BaseRegistryStorage
    {
        private static readonly ILog log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

        private static readonly object padLock = new object();
        private static volatile ConfigurationRegistryStorage instance = null;
        
        public ConfigurationRegistryStorage() : base(null) { }
        public ConfigurationRegistryStorage(IRegistryKey key) : base(key) { }

        /// <summary>
        /// ConfigurationRegistryStorage singleton instance
        /// Locked in order to provide thread safety
        /// </summary>
        /// <returns>Return ConfigurationRegistryStorage instance</returns>
        public static ConfigurationRegistryStorage Instance()
        {
            // This is double-checked locking. The unlocked test skips the lock once an instance
            // exists, and the second test inside the lock stops two threads that both saw null
            // from each building an instance. Volatile makes the stored reference visible to other
            // threads.
            if (instance == null)
            {
                lock (padLock)
                {
                    if (instance == null)
                    {
                        instance = new ConfigurationRegistryStorage();
                    }
                }
            }
            return instance;
        }

        /// <summary>
        /// Gather configuraiton list
        /// </summary>
        /// <param name="owner"></param>
        /// <returns></returns>
        public Configurations GetConfigurationList(string owner)
        {
            Configurations configKeyCollection = new Configurations();
            try
            {
                _registryLocalMachine.UsingReadableSubkey("Configurations", rkey =>
                {
                    foreach (var valueName in rkey.GetValueNames())
                    {
                        Keys actualValue;
                        try
                        {
                            // Enum.Parse accepts numeric strings, so values saved under names such
                            // as "3" parse back to Keys member 3, and any in-range integer parses
                            // even without a defined member. Names that fail to parse are skipped.
                            actualValue = (Keys)Enum.Parse(typeof(Keys), valueName);
                        }
                        catch
                        {
                            continue;
                        }
                        configKeyCollection.Add(actualValue, rkey.GetValue(valueName).ToString());
                    }
                });
                
            }
            catch (Exception ex)
            {
                // A failure to open the subkey is logged, and the collection is returned with
                // whatever it holds so far, possibly empty.
                log.Error(ex);
            }

            return configKeyCollection;
        }

        public bool SaveConfigurationList(Configurations configDictionary)
        {
            try
            {
                _registryLocalMachine.UsingWritableSubKey("Configurations",
                    rkey =>
                    {
                        foreach (var setting in configDictionary)
                        {
                            // Each entry is written under its numeric name, overwriting any
                            // existing value; registry values absent from the dictionary are left
                            // in place.
                            rkey.SetValue(((int)setting.Key).ToString(), setting.Value);
                        }
                    });
            }
            catch (Exception ex)
            {
                log.Error(ex);
                return false;
            }
            return true;
        }

        public String GetValue(Keys key)
        {
            try
            {
                object res = _getInternal(key);
                // A missing subkey, a missing value and any exception all give String.Empty, so
                // callers cannot tell an absent setting from an empty one.
                return res == null ? String.Empty : res.ToString(); 
            }
            catch (Exception)
            {
                return String.Empty;
            }
        }

        public bool SaveValue(Keys key, string value)
        {
            try
            {
                return _registryLocalMachine.UsingWritableSubKey("Configurations",
                    rkey =>
                    {
                        rkey.SetValue(((int)key).ToString(), value);
                        return true;
                    });
            }
            catch (Exception)
            {
                return false;
            }
        }

        private object _getInternal(Keys key)
        {
            // The second callback throws ArgumentNullException, and GetValue turns that into an
            // empty string.
            return _registryLocalMachine.UsingReadableSubkey<object>("Configurations",
                 useKey => // Using callback to get the value
                 {
                     return useKey.GetValue(((int)key).ToString());
                 }, // Call when key is found
                 useKey => // Callback used when the value is not found
                 {
                     ConfigurationRegistryStorage.log.WarnFormat("The key {0} wasn't found, creating new default value [{1}] ", key, useKey);
                     throw new ArgumentNullException(key.ToString() + " was empty string, tried creating with " + useKey);
                 });
        }
    }
}
