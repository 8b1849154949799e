/*
 * Parameterless exception type that adds nothing to the base Exception.
 */
using System;

namespace Belrabex.Utilities.Storage
{
    public class LicenseDoesntExistException : Exception
    {
        public LicenseDoesntExistException() : base() { }
    }

}
