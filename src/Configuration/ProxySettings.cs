/*
 * Holds proxy connection settings as a data contract, so every property, including the password,
 * is a serialized member. The port is kept as a string, and nothing here parses or checks any of
 * the values.
 */
using System;
using System.Runtime.CompilerServices;
using System.Runtime.Serialization;

namespace Belrabex.Utilities.Configuration
{
	[DataContract]
	public class ProxySettings
	{
		[DataMember]
		public string ProxyHost { 
			[MethodImpl(MethodImplOptions.NoInlining)]
			get; 
			[MethodImpl(MethodImplOptions.NoInlining)]
			set; 
		}

		[DataMember]
		public string ProxyPort { 
			[MethodImpl(MethodImplOptions.NoInlining)]
			get; 
			[MethodImpl(MethodImplOptions.NoInlining)]
			set; 
		}

		[DataMember]
		public string ProxyUsername
		{ 
			[MethodImpl(MethodImplOptions.NoInlining)]
			get; 
			[MethodImpl(MethodImplOptions.NoInlining)]
			set; 
		}
		
		[DataMember]
		public string ProxyPwd
		{ 
			[MethodImpl(MethodImplOptions.NoInlining)]
			get; 
			[MethodImpl(MethodImplOptions.NoInlining)]
			set; 
		}
		
		[DataMember]
		public string ProxyDomain
		{ 
			[MethodImpl(MethodImplOptions.NoInlining)]
			get; 
			[MethodImpl(MethodImplOptions.NoInlining)]
			set; 
		}

		[DataMember]
		public string ProxyType 
		{ 
			[MethodImpl(MethodImplOptions.NoInlining)]
			get; 
			[MethodImpl(MethodImplOptions.NoInlining)]
			set; 
		}

		/// <summary>
		/// If this is never set, it keeps the DateTime default of DateTime.MinValue.
		/// </summary>
		[DataMember]
		public DateTime CreateDate 
		{ 
			[MethodImpl(MethodImplOptions.NoInlining)]
			get; 
			[MethodImpl(MethodImplOptions.NoInlining)]
			set; 
		}
	}
}
