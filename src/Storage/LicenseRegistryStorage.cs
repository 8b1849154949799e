/*
 * Stores a license as six named values under one registry subkey of the base class's
 * _registryLocalMachine key. GetLicense reads the six values into an EncryptedLicense and returns
 * its decrypted form. SaveLicense writes the same six values from an EncryptedLicense. Every read
 * failure reaches the caller as LicenseDoesntExistException, while a write failure reaches it only
 * as a false result.
 */
using System;
using System.Reflection;
using Belrabex.Utilities.Licensing;
using log4net;

namespace Belrabex.Utilities.Storage
{
    public class LicenseRegistryStorage : BaseRegistryStorage, ILicenseRegistryStorage {
        private static readonly ILog Log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);
        private static volatile LicenseRegistryStorage _instance = null;
        private static readonly object monitor = new object();
        private const string Path = CommonHeimdalData.Registry.LicenseKey;

        /// <summary>
        /// Each value name is the member's text, e.g. "API_URL", so renaming a member changes which
        /// registry value is read and written and hides licenses stored under the old name.
        /// </summary>
        private enum Reserved { API_URL, LICENSE_TOKEN_KEY, CDN_URL, CUSTOM_FEATURES, CORPORATE_ID, XML_KEY_STRING }

        #region " Singleton "
        /// <summary>
        /// Double-checked locking: the volatile field lets a thread that skips the lock see a fully
        /// built instance. The constructor is public, so callers may still create other instances.
        /// </summary>
        public static LicenseRegistryStorage Instance() {
            if (_instance == null) {
                lock (monitor) {
                    if (_instance == null) {
                        _instance = new LicenseRegistryStorage();
                    }
                }
            }

            return _instance;
        }
        #endregion

        public LicenseRegistryStorage() : base(null) {
        }

        public Licensing.License GetLicense() {
            try {
                //  func convert reg to license.
                return _registryLocalMachine.UsingReadableSubkey(Path, regPath => {
                    var license = new EncryptedLicense();
                    // When a value is missing, GetValue yields null and the ToString call throws
                    // NullReferenceException, which the first catch turns into
                    // LicenseDoesntExistException.
                    license.ApiUrl = regPath.GetValue(Reserved.API_URL.ToString()).ToString();
                    license.ActivationKey = regPath.GetValue(Reserved.LICENSE_TOKEN_KEY.ToString()).ToString();
                    license.CdnUrl = regPath.GetValue(Reserved.CDN_URL.ToString()).ToString();
                    license.FeatureStrings = regPath.GetValue(Reserved.CUSTOM_FEATURES.ToString()).ToString();
                    license.CorpId = regPath.GetValue(Reserved.CORPORATE_ID.ToString()).ToString();
                    license.XmlKeyString = regPath.GetValue(Reserved.XML_KEY_STRING.ToString()).ToString();

                    return license.Decrypt();
                });
            }
            catch (NullReferenceException) {
                throw new LicenseDoesntExistException();
            }
            catch (Exception ex) {
                Log.Info("GetLicense Failed.", ex);
                throw new LicenseDoesntExistException();
            }
        }

        /// <summary>
        /// Any exception is logged at Error and yields false. The values are written one at a time,
        /// so a failure partway through leaves the earlier values already written.
        /// </summary>
        public bool SaveLicense(EncryptedLicense license) {
            try {
                _registryLocalMachine.UsingWritableSubKey(Path, (rkey) => {
                    rkey.SetValue(Reserved.API_URL.ToString(), license.ApiUrl);
                    rkey.SetValue(Reserved.CORPORATE_ID.ToString(), license.CorpId);
                    rkey.SetValue(Reserved.LICENSE_TOKEN_KEY.ToString(), license.ActivationKey);
                    rkey.SetValue(Reserved.CDN_URL.ToString(), license.CdnUrl);
                    rkey.SetValue(Reserved.XML_KEY_STRING.ToString(), license.XmlKeyString);
                    rkey.SetValue(Reserved.CUSTOM_FEATURES.ToString(), license.FeatureStrings);
                });
            }
            catch (Exception ex) {
                Log.Error(ex);
                return false;
            }

            return true;
        }
    }
}
