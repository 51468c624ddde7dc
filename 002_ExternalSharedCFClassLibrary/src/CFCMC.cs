/*
 * Declares an empty CFCMC class with no fields and only a parameterless constructor that does
 * nothing.
 */
using Org.BouncyCastle.Crypto;
using Org.BouncyCastle.Crypto.Parameters;
using Org.BouncyCastle.Math;
using Org.BouncyCastle.X509;
using Org.BouncyCastle.Security;


using Org.BouncyCastle.OpenSsl;
using Org.BouncyCastle.Pkcs;
using Org.BouncyCastle.Asn1;
using Org.BouncyCastle.Crypto.Digests;
using Org.BouncyCastle.Crypto.Signers;

namespace ExternalSharedCFClassLibrary
{
	public class CFCMC
	{
		public CFCMC()
		{
		}


	}
}
