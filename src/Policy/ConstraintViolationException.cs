/*
 * An exception type whose constructor passes the given text straight to Exception as its message.
 */
using System;
using System.Runtime.CompilerServices;

namespace Belrabex.Utilities.Policy
{
	public class ConstraintViolationException : Exception
	{
		[MethodImpl(MethodImplOptions.NoInlining)]
		public ConstraintViolationException(string toString) : base(toString)
		{
		}
	}
}
