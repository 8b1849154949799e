/*
 * Exception type that carries only a message and adds nothing beyond Exception.
 */
namespace Belrabex.Utilities
{
    using System;
    using System.Runtime.CompilerServices;

    public class NoValueYet : Exception
    {
        [MethodImpl(MethodImplOptions.NoInlining)]
        public NoValueYet(string s) : base(s)
        {
        }
    }
}
