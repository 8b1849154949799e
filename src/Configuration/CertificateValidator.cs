/*
 * A WCF certificate check that accepts a certificate only when its thumbprint equals one fixed
 * string, and otherwise throws SecurityTokenValidationException.
 */
using System.IdentityModel.Selectors;
using System.IdentityModel.Tokens;
using System.Runtime.CompilerServices;
using System.Security.Cryptography.X509Certificates;
using log4net;

namespace Belrabex.Utilities.Configuration
{
	public class CertificateValidator : X509CertificateValidator
	{
		[MethodImpl(MethodImplOptions.NoInlining)]
		public override void Validate(X509Certificate2 certificate)
		{
			if (certificate.Thumbprint != "0˜ë¦¦ÀØ‹- €î·")
			{
				throw new SecurityTokenValidationException("Remote certificate not trusted");
			}
		}
	}
}
