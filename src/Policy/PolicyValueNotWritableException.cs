/*
 * An exception that carries only a message, passing its argument straight to the base class.
 */
using System;

namespace Belrabex.Utilities.Policy
{
    public class PolicyValueNotWritableException : Exception
    {
        public PolicyValueNotWritableException(string format) : base(format) { }
    }
}
