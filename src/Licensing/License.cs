/*
 * Loads a license from JSON and answers which license type and features it grants. FromString
 * turns the text into ASCII bytes, passes them through the verifier, and deserializes whatever
 * bytes come back. The license type and every feature check are worked out from the feature list
 * alone. EncryptedLicense holds each field as a separately encrypted string, Decrypt rebuilds a
 * plain License from it, and EmptyLicense grants nothing.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Runtime.Serialization;
using System.Runtime.Serialization.Json;
using System.Text;
using System.Xml.Serialization;

namespace Belrabex.Utilities.Licensing
{
    [DataContract]
    public class License
    {
        /// <summary>
        /// Single quotes are replaced with double quotes so this built-in default becomes valid
        /// JSON before it is parsed.
        /// </summary>
        private static string licenseString = @"{'api-url':null,'cdn-url':null,'key':null,'uuid':null,'features':['CORP_LICENSE_FLAG'],'licenseType':'Corp','ActivationKey':'8688403538M2286763399M9220496765M4292889556'}".Replace('\'', '\"');     //Default license

        /// <summary>
        /// Parsed when the class is first used, so a failure in verifying or parsing the default
        /// surfaces as a TypeInitializationException.
        /// </summary>
        public static License AlvelioFree = FromString(licenseString);

        [DataMember(Name = "api-url")]
        public string ApiUrl;
        [DataMember(Name = "cdn-url")]
        public string CdnUrl;

        [DataMember(Name = "key")]
        public string XmlKeyString;

        [DataMember(Name = "uuid")]
        public string CorpId;

        [DataMember(Name = "features")]
        public List<string> FeatureStrings;

        /// <summary>
        /// DataContractJsonSerializer creates objects without running field initializers, so a JSON
        /// document without this key leaves the field null, not empty.
        /// </summary>
        [DataMember(Name = "ActivationKey", EmitDefaultValue=true, IsRequired = false)]
        public string ActivationKey = string.Empty;

        public byte[] XmlKey
        {
            // Decoded again on every read; a null key throws ArgumentNullException and text that
            // is not Base64 throws FormatException.
            get { return Convert.FromBase64String(XmlKeyString); }
        }

        /// <summary>
        /// The setter discards its value, so any deserialized type is ignored and the type always
        /// comes from FeatureStrings.
        /// </summary>
        [DataMember(Name = "LicenseType")]
        public virtual LicenseTypes LicenseType
        {
            get
            {

                // Checks run Free, then Pro, then Corp, so a list holding both the free and the
                // corp flag reports Free, and a list with none of them also reports Free. A null
                // list throws.
                if (FeatureStrings.Contains(CommonHeimdalData.License.FreeLicenseFlag.ToString()))
                {
                    return LicenseTypes.Free;
                }
                if (FeatureStrings.Contains(CommonHeimdalData.License.ProLicenseFlag.ToString()))
                {
                    return LicenseTypes.Pro;
                }
                if (FeatureStrings.Contains(CommonHeimdalData.License.CorpLicenseFlag.ToString()))
                {
                    return LicenseTypes.Corp;
                }
                return LicenseTypes.Free;
            }
            set { }
        }

        public virtual bool IsFeatureAvailable(Features feature)
        {
            switch (feature)
            {
                case Features.MalwareDetection:
                    return FeatureStrings.Contains(CommonHeimdalData.License.MalwareDetectionFeature.ToString());
                case Features.Patching:
                    return FeatureStrings.Contains(CommonHeimdalData.License.VulnerableSoftwarePatchingFeature.ToString());
                case Features.SecDns:
                    return FeatureStrings.Contains(CommonHeimdalData.License.SecDnsFeature.ToString());
                case Features.LogForwarding:
                    return FeatureStrings.Contains(CommonHeimdalData.License.ForwardLogsFeature.ToString());
                case Features.Beta:
                    return FeatureStrings.Contains(CommonHeimdalData.License.BetaFeature.ToString());
                default:
                    return false;
            }
        }

        public static License FromString(string license)
        {
            License lc;
            // Only the bytes that Verify returns are parsed; any non-ASCII character becomes '?'
            // in both conversions.
            var bytes = Encoding.ASCII.GetBytes(license);
            var decedBytes = KeyCzarVerifier.Instance.Verify(bytes);
            var paredToString = Encoding.ASCII.GetString(decedBytes);
            lc =  new DataContractJsonSerializer(typeof (License)).ReadObject(
                    new MemoryStream(Encoding.ASCII.GetBytes(paredToString))) as License;
            return lc;
        }

        public static License FromFile(string path)
        {
            return FromString(File.ReadAllText(path));
        }

        /// <summary>
        /// A new security utility object encrypts each field separately, and the feature list is
        /// first joined with commas, so ["A","B"] becomes the single string "A,B".
        /// </summary>
        public EncryptedLicense Encrypt()
        {
            var instance = SecurityUtility.CreateSecurityUtilityObject();

            return new EncryptedLicense
            {
                XmlKeyString = instance.EncryptString(XmlKeyString),
                CdnUrl = instance.EncryptString(CdnUrl),
                ApiUrl = instance.EncryptString(ApiUrl),
                CorpId = instance.EncryptString(CorpId),
                FeatureStrings = instance.EncryptString(string.Join(",", FeatureStrings)),
                ActivationKey = instance.EncryptString(ActivationKey),
            };
        }
    }

    /// <summary>
    /// Every feature check returns false and the type is always Error, whatever its fields hold.
    /// </summary>
    public class EmptyLicense : License
    {
        public override bool IsFeatureAvailable(Features feature)
        {
            return false;
        }

        public override LicenseTypes LicenseType
        {
            get { return LicenseTypes.Error; }
        }
    }

    public class EncryptedLicense : License
    {
        /// <summary>
        /// Hides the inherited list with one encrypted string, so the base list field stays unset
        /// on encrypted instances.
        /// </summary>
        public new string FeatureStrings;

        public License Decrypt()
        {
            var instance = SecurityUtility.CreateSecurityUtilityObject();
            // Split reverses the join done in Encrypt, so an empty feature list comes back as a
            // list holding one empty string.
            return new License
            {
                XmlKeyString = instance.DecryptString(XmlKeyString),
                CdnUrl = instance.DecryptString(CdnUrl),
                ApiUrl = instance.DecryptString(ApiUrl),
                CorpId = instance.DecryptString(CorpId),
                FeatureStrings = instance.DecryptString(FeatureStrings).Split(',').ToList(),
                ActivationKey = instance.DecryptString(ActivationKey)
            };
        }
    }
}
