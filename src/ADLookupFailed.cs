/*
 * Exception type that only passes its message on to the base Exception.
 */
namespace Belrabex.Utilities
{
    using System;
    using System.Runtime.CompilerServices;

    public class ADLookupFailed : Exception
    {
        [MethodImpl(MethodImplOptions.NoInlining)]
        public ADLookupFailed(string s) : base(s)
        {
        }
    }
}
