/*
 * Exception raised by KeyCzarVerifier when a signature check fails.
 */
namespace Belrabex.Utilities
{
    using System;

    public class KeyCzarVerifyException : Exception
    {
        public KeyCzarVerifyException(string verificationFailureOfData)
            : base(verificationFailureOfData)
        { }
    }

}
