/*
 * Configurations and ConfigurationValues are dictionaries keyed by Keys, and ConfigurationValue
 * pairs a string with an Encrypted flag that starts as false. ServiceConfig builds WCF pieces: a
 * named-pipe binding with transport security and 10,000,000-byte limits, a certificate imported
 * from embedded resource bytes, and localhost endpoint addresses under Webangular.
 */
using System;
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using System.Security.Cryptography.X509Certificates;
using System.ServiceModel;
using System.ServiceModel.Channels;
using log4net;

namespace Belrabex.Utilities.Configuration
{
	public class Configurations : Dictionary<Keys, string>
	{
		[MethodImpl(MethodImplOptions.NoInlining)]
		public string GetValue(Keys key)
		{
			string value;
			// A missing key returns null instead of throwing as the indexer would, so callers
			// cannot tell a missing key from a stored null.
			if (!TryGetValue(key, out value))
				return null;
			return value;
		}

	}

	public class ConfigurationValues : Dictionary<Keys, ConfigurationValue>
	{
		[MethodImpl(MethodImplOptions.NoInlining)]
		public ConfigurationValue GetValue(Keys key)
		{
			ConfigurationValue value;
			if (!TryGetValue(key, out value))
				return null;
			return value;
		}

	}

	public class ConfigurationValue
	{
		public string Value;
		public Boolean Encrypted = false;
	}

	public static class ServiceConfig
	{

		public static Binding NamedPipeBinding
		{
			[MethodImpl(MethodImplOptions.NoInlining)]
			get
			{
				var ret = new NetNamedPipeBinding();
				ret.Security.Mode = NetNamedPipeSecurityMode.Transport;
				ret.Security.Transport.ProtectionLevel = System.Net.Security.ProtectionLevel.EncryptAndSign;
				// For buffered transfer WCF requires MaxBufferSize to equal
				// MaxReceivedMessageSize, so both limits below must change together.
				ret.MaxReceivedMessageSize = 10000000;
				ret.MaxBufferPoolSize = 10000000;
				ret.MaxBufferSize = 10000000;
				ret.ReceiveTimeout = TimeSpan.MaxValue;
				ret.SendTimeout = TimeSpan.MaxValue;
				return ret;
			}
		}

		public static X509Certificate2 Certificate
		{
			[MethodImpl(MethodImplOptions.NoInlining)]
			get
			{
				// Each get imports a new certificate object, and the Exportable flag allows its
				// private key to be exported.
				var cert = new X509Certificate2();
				cert.Import(Resources.CertTest, "000123", X509KeyStorageFlags.Exportable);
				return cert;
			}
			
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		public static EndpointAddress NamedPipeWcfAddress(string endPoint)
		{
			return new EndpointAddress(new Uri("net.pipe://localhost/Webangular/" + endPoint), EndpointIdentity.CreateSpnIdentity("MachineToMachine"));
		}
		[MethodImpl(MethodImplOptions.NoInlining)]
		internal static EndpointAddress TcpWcfAddress(string endPoint)
		{
			return new EndpointAddress(new Uri("net.tcp://localhost/Webangular/" + endPoint), new DnsEndpointIdentity("Root"));
		}

	}
}
