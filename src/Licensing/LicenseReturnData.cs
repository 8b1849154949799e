/*
 * Carries the result of a license registration, a return code and a license type, as a data
 * contract for serialization. Two instances are equal when both fields match, and the hash is
 * built from the same two fields, so equal objects hash alike.
 */
using System.Runtime.Serialization;

namespace Belrabex.Utilities.Licensing
{
    [DataContract]
    public class LicenseReturnData
    {
        RegisterLicenseReturnCode _enumValue;
        LicenseTypes _licenseType;

        [DataMember]
        public RegisterLicenseReturnCode ReturnCode
        {
            get { return _enumValue; }
            set { _enumValue = value; }
        }

        [DataMember]
        public LicenseTypes LicenseType
        {
            get
            {
                return _licenseType;
            }
            set { _licenseType = value; }
        }

        #region Equality

        public override bool Equals(object obj)
        {
            if (ReferenceEquals(null, obj)) return false;
            if (ReferenceEquals(this, obj)) return true;
            // An exact type match is required, so an instance of a derived class never equals a
            // LicenseReturnData, even with the same field values.
            if (obj.GetType() != typeof (LicenseReturnData)) return false;
            return Equals((LicenseReturnData) obj);
        }

        public bool Equals(LicenseReturnData other)
        {
            if (ReferenceEquals(null, other)) return false;
            if (ReferenceEquals(this, other)) return true;
            return Equals(other.ReturnCode, ReturnCode) && Equals(other.LicenseType, LicenseType);
        }

        public override int GetHashCode()
        {
            // Multiplying the first hash by 397 before the XOR means a pair with its two values
            // swapped will usually hash differently.
            return ((ReturnCode.GetHashCode()*397) ^ LicenseType.GetHashCode());
        }

        #endregion Equality
    }
}
