/*
 * Declares licence storage: reading gives a License, while saving takes an EncryptedLicense and
 * returns a bool.
 */
using Belrabex.Utilities.Licensing;

namespace Belrabex.Utilities.Storage
{
    public interface ILicenseRegistryStorage
    {
        License GetLicense();

        bool SaveLicense(EncryptedLicense license);
    }
}
