/*
 * An exception that carries only a message and adds no fields or behavior.
 */
using System;

namespace Belrabex.Utilities.Policy
{
	public class NoPolicySettingException : Exception {
		public NoPolicySettingException(string message) : base(message) { }
	}
}
