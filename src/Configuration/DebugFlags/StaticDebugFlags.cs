/*
 * Debug flags whose answer comes from one boolean fixed at construction. For each key that value
 * goes through the base class's WithOverrides, and AssumeSet runs the action only when the result
 * is true.
 */
using System;
using System.Runtime.CompilerServices;
using log4net;

namespace Belrabex.Utilities.Configuration.DebugFlags
{
	public class StaticDebugFlags : BaseDebugFlags
	{
		private readonly bool _value;
		private static readonly ILog Logger = LogManager.GetLogger(typeof(StaticDebugFlags));

		[MethodImpl(MethodImplOptions.NoInlining)]
		public StaticDebugFlags(bool staticValue)
		{
			_value = staticValue;
			Logger.DebugFormat("Creating new static debugflags. Value = {0}", staticValue);
		}
		
		[MethodImpl(MethodImplOptions.NoInlining)]
        public override void AssumeSet(string key, Action action)
        {
			if (WithOverrides(key, _value))
			{
				action();
			}
        }

		[MethodImpl(MethodImplOptions.NoInlining)]
        public override bool IsSet(string key)
        {
			return WithOverrides(key, _value);
        }
    }
}
