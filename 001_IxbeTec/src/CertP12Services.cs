/*
 * Answers OCSP requests and builds or reads PKCS#12 key stores. GetResponse parses a DER OCSP
 * request, finds each certificate's issuing CA in the static OCSPCache by issuer name and key
 * hash, looks the serial up in the revocation table, and signs a basic response with that CA's
 * OCSP key. CheckAndUpdateCache fills the cache at most once an hour through GetOCSPService, which
 * takes the key pair out of a stored P12 with P12Utils.GetKeysFromP12. P12Utils also makes random
 * passwords over a 32-character alphabet, reversibly transforms them, and writes stores holding a
 * key and its chain.
 */
using Microsoft.WindowsAzure;
using Microsoft.WindowsAzure.Storage.Table;
using Org.BouncyCastle.Asn1;
using Org.BouncyCastle.Asn1.Ocsp;
using Org.BouncyCastle.Asn1.X509;
using Org.BouncyCastle.Crypto;
using Org.BouncyCastle.Crypto.Prng;
using Org.BouncyCastle.Ocsp;
using Org.BouncyCastle.Pkcs;
using Org.BouncyCastle.Security;
using Org.BouncyCastle.Security.Certificates;
using Org.BouncyCastle.X509;
using System;
using System.Collections;
using System.Linq;
using System.Runtime.Caching;
using System.Security.Cryptography;
using System.Text;

namespace IxbeTec
{
	public class OCSPService
	{
		public X509Certificate theOCSPCert;
		public AsymmetricCipherKeyPair oCSPkeyPair;
		public string Algo;
		public string CA_ID;
		public string CA_NameHash;
		public string CA_KeyHash;

		/// <summary>
		/// Returns null when the table has no row for CA_ID. RowKey becomes the key hash and
		/// CANameHash the name hash, and the cache is filled under these two values.
		/// </summary>
		public static OCSPService GetOCSPService(string CA_ID)
		{
			OCSPService oCSPService = null;
			OCSPTableEntry theRow = OCSPTableEntryAccess.ReadOCSPTableEntry(CA_ID);
			X509CertificateParser oCSPCertParser = new X509CertificateParser();
			if (theRow != null)
			{
				oCSPService = new OCSPService();
				oCSPService.theOCSPCert = oCSPCertParser.ReadCertificate(theRow.OCSPCert);
				oCSPService.oCSPkeyPair = P12Utils.GetKeysFromP12(theRow.P12, theRow.Password);
				oCSPService.Algo = theRow.Algo;
				oCSPService.CA_ID = theRow.PartitionKey;
				oCSPService.CA_NameHash = theRow.CANameHash;
				oCSPService.CA_KeyHash = theRow.RowKey;
			}
			return oCSPService;
		}

		/// <summary>
		/// Uppercase hex with BitConverter's dashes removed, e.g. {0x0A, 0xFF} gives "0AFF"; issuer
		/// hashes from requests are turned into cache keys this way.
		/// </summary>
		public static string ToHexString(byte[] src)
		{
			return BitConverter.ToString(src).Replace("-", "");
		}

		/// <summary>
		/// Returns a DER OCSPResponse. If any requested certificate's issuer is not cached, the
		/// whole reply is MalformedRequest with no statuses. Any exception also yields
		/// MalformedRequest, logged only when the OCSPLogging setting is "true" in any case.
		/// </summary>
		public static byte[] GetResponse(byte[] binocspreq)
		{
			Org.BouncyCastle.Ocsp.OCSPRespGenerator respGenerator = new Org.BouncyCastle.Ocsp.OCSPRespGenerator();
			Org.BouncyCastle.Ocsp.OcspResp response = null;

			try
			{
				BasicOcspRespGenerator basicRespGen = null;
				OcspReq ocspreq = new OcspReq(binocspreq);
				Req[] requests = ocspreq.GetRequestList();
				OCSPService ocspService = null;
				foreach (Req oneRequest in requests)
				{
					CertificateID certId = oneRequest.GetCertID();

					string CA_NameHash = ToHexString(certId.GetIssuerNameHash());
					string CA_KeyHash = ToHexString(certId.GetIssuerKeyHash());

					// update is false, so an issuer that CheckAndUpdateCache has not loaded is
					// never read from the table here.
					ocspService = OCSPCache.oCSPCache.GetOCSP(null, CA_NameHash, CA_KeyHash, false);
					if (ocspService == null)
						return new OCSPRespGenerator().Generate(OCSPRespGenerator.MalformedRequest, null).GetEncoded();

					// Made once, from the public key of the first CA matched, which also sets the
					// responder ID.
					if (basicRespGen == null)
						basicRespGen = new Org.BouncyCastle.Ocsp.BasicOcspRespGenerator(ocspService.oCSPkeyPair.Public);
					// The serial is looked up as BigInteger base-16 text, e.g. 255 becomes "ff". A
					// row means revoked with its stored date and reason; no row means Good.
					CertificateRevocationTableEntry myrtnrow = CertificateRevocationTableEntryAccess.ReadCertificateRevocationTableEntry(ocspService.CA_ID, certId.SerialNumber.ToString(16));

					CertificateStatus certstatus = CertificateStatus.Good;
					if (myrtnrow != null)
					{
						certstatus = new RevokedStatus(myrtnrow.EffectiveRevocationDate, myrtnrow.MyRevocationReason);
					}
					// thisUpdate is one hour back and nextUpdate 30 hours ahead, a 31-hour window.
					basicRespGen.AddResponse(certId, certstatus, DateTime.UtcNow - TimeSpan.FromHours(1), DateTime.UtcNow + TimeSpan.FromHours(30), null);
				}

				X509Certificate[] ocspCerts = new X509Certificate[1];

				// The last matched CA's certificate is included, and its key and algorithm sign
				// the response.
				ocspCerts[0] = ocspService.theOCSPCert;
				// Only the nonce extension is echoed; other request extensions are dropped.
				if (ocspreq.RequestExtensions != null)
				{
					Hashtable ht = new Hashtable();
					foreach (DerObjectIdentifier oid in ocspreq.RequestExtensions.GetExtensionOids())
					{
						if (oid.Equals(OcspObjectIdentifiers.PkixOcspNonce))
							ht.Add(oid, ocspreq.RequestExtensions.GetExtension(oid));
					}
					X509Extensions reqExt = new X509Extensions(ht);
					basicRespGen.SetResponseExtensions(reqExt);
				}
				var theBasicOCSPResp = basicRespGen.Generate(ocspService.Algo, ocspService.oCSPkeyPair.Private, ocspCerts, DateTime.UtcNow - TimeSpan.FromHours(1));
				Asn1Object asn1Object = Asn1Object.FromByteArray(theBasicOCSPResp.GetEncoded());
				response = respGenerator.Generate(OCSPRespGenerator.Successful, theBasicOCSPResp);
			}
			catch (Exception e)
			{
				string logging = CloudConfigurationManager.GetSetting("OCSPLogging");
				if (logging != null && logging.ToLower() == "true")
					LoggerClass.LogMessage("OCSP Exception", e, System.Guid.NewGuid().ToString(), null);
				response = respGenerator.Generate(OCSPRespGenerator.MalformedRequest, null);
			}
			return response.GetEncoded();
		}
	}

	public class OCSPCache
	{
		CacheHandler myCache = new CacheHandler();

		public static OCSPCache oCSPCache = new OCSPCache();

		/// <summary>
		/// Static and in local time, so one refresh window is shared by every caller in the
		/// process.
		/// </summary>
		private static DateTime lastCacheUpdate = DateTime.MinValue;

		public OCSPCache()
		{
		}

		/// <summary>
		/// Tries the key hash, then the name hash, then CA_ID, skipping nulls. Only when all miss
		/// and update is true does it read the table by CA_ID and add the result under its name
		/// hash and key hash.
		/// </summary>
		public OCSPService GetOCSP(string CA_ID, string OCSP_NameHash, string OCSP_KeyHash, bool update )
		{
			OCSPService ocspservice = null;

			if (OCSP_KeyHash != null)
				ocspservice = myCache.Get<OCSPService>(OCSP_KeyHash);
			if (OCSP_NameHash != null && ocspservice == null)
				ocspservice = myCache.Get<OCSPService>(OCSP_NameHash);
			if (CA_ID != null && ocspservice == null)
				ocspservice = myCache.Get<OCSPService>(CA_ID);
			if ( ocspservice == null & update )
			{
				ocspservice = OCSPService.GetOCSPService(CA_ID);
				if ( ocspservice != null )
				{
					myCache.Add<OCSPService>(ocspservice, ocspservice.CA_NameHash);
					myCache.Add<OCSPService>(ocspservice, ocspservice.CA_KeyHash);
				}
			}
			return ocspservice;
		}

		/// <summary>
		/// The timestamp is set before loading, so if a load throws partway, the next try still
		/// waits an hour.
		/// </summary>
		public static void CheckAndUpdateCache()
		{
			if (lastCacheUpdate + TimeSpan.FromHours(1) < DateTime.Now)
			{
				lastCacheUpdate = DateTime.Now;
				foreach(String s in OCSPTableEntryAccess.ReadOCSPTableEntryIDs())
				{
					oCSPCache.GetOCSP(s, null, null, true);
				}
			}
		}
	}

	public class P12Utils
	{
		public static RNGCryptoServiceProvider systemRNG = new RNGCryptoServiceProvider();

		public Pkcs12Store TheStore;

		/// <summary>
		/// 32 characters without I, O, 0 and 1, so each character is exactly 5 bits and every index
		/// fits the mask PasswordTheBits (31).
		/// </summary>
		private static char[] PasswordValidChars = { 'A', 'B', 'C', 'D', 'E', 'F', 'G', 'H', 'J', 'K', 'L', 'M', 'N', 'P', 'Q', 'R', 'S', 'T', 'U', 'V', 'W', 'X', 'Y', 'Z', '2', '3', '4', '5', '6', '7', '8', '9' };
		private const int PasswordBitsPerChar = 5;
		private const int PasswordTheBits = 31;
		private static string P12MagicString = null;
		public static string P12MagicString2 = "PLACEHLDERKEYCHANGEME";

		/// <summary>
		/// XORs CSPRNG bytes with System.Random bytes, then XORs the first eight bytes with the
		/// tick count, lowest byte first; from the ninth byte on the shifted ticks are zero and
		/// change nothing.
		/// </summary>
		public static byte[] GetRand( int siz)
		{
			byte[] strongRand = new byte[siz];
			systemRNG.GetBytes(strongRand);
			byte[] weakRand = new byte[siz];
			new Random().NextBytes(weakRand);
			for (int i = 0; i < siz; i++)
			{
				strongRand[i] ^= weakRand[i];
			}
			long ticks = DateTime.Now.Ticks;
			for (int i = 0; i < siz; i++)
			{
				strongRand[i] ^= (byte)(ticks & 0xff);
				ticks >>= 8;
			}
			return strongRand;

		}
		/// <summary>
		/// Length is EntropyBits/5 rounded up: 130 or 128 both give 26 characters. Each takes the
		/// low 5 bits of one random byte, so all 32 characters are equally likely.
		/// </summary>
		public static string CreatePassword(int EntropyBits = 130)
		{
			// Entropy equals 5 bits per account


			var cryptoProvider = new RNGCryptoServiceProvider();
			int accounts = (EntropyBits + 4) / 5;
			var sb = new StringBuilder(accounts);
			byte[] randomBuffer = new byte[accounts];

			cryptoProvider.GetBytes(randomBuffer);

			for (int i = 0; i < accounts; i++)
			{
				sb.Append(PasswordValidChars[randomBuffer[i] & PasswordTheBits]);
			}

			return sb.ToString();
		}

		/// <summary>
		/// Returns the index 0-31; lowercase letters, I, O, 0 and 1 throw.
		/// </summary>
		public static int GetCharValue(char c)
		{
			for (int j = 0; j < PasswordValidChars.Length; j++)
			{
				if (c == PasswordValidChars[j])
					return j;
			}
			throw new Exception("Bad Password Character");
		}

		// Transform a password into a slightly different password
		// Because P12's have a corrupt records if you try and get two records out with the same password
		public static string ManglePassword(string srcPswd, string Mangler, bool MangleIt)
		{
			if (P12MagicString == null)
				P12MagicString = CloudConfigurationManager.GetSetting("P12MagicString");

			string desPswd = string.Empty;
			int z;
			// d is the raw char code of Mangler (not an alphabet index); e and f are alphabet
			// indexes from the two magic strings. Mangling adds d+e then XORs f, unmangling XORs f
			// then subtracts, and the 5-bit mask makes them inverses. Example: z=3, d=65, e=1, f=2
			// gives 69^2=71, masked 7 ('H'); back, 7^2=5, 5-66=-61, masked 3. An empty Mangler or
			// magic string makes the modulo throw.
			for (int i = 0; i < srcPswd.Length; i++)
			{
				int d = Mangler[i % Mangler.Length];
				z = GetCharValue(srcPswd[i]);
				int e = GetCharValue(P12MagicString[i % P12MagicString.Length]);
				int f = GetCharValue(P12MagicString2[i % P12MagicString2.Length]);

				if (MangleIt)
				{
					z = z + d + e;
					z = z ^ f;
				}
				else
				{
					z = z ^ f;
					z = z - (d + e);

				}
				z &= PasswordTheBits;
				desPswd += PasswordValidChars[z].ToString();
			}

			return desPswd;
		}

		/// <summary>
		/// Returns null when no key entry exists; the public half comes from the chain's first
		/// certificate.
		/// </summary>
		public static AsymmetricCipherKeyPair GetKeysFromP12(byte[] p12, string pswd)
		{
			var store = new Pkcs12Store(new System.IO.MemoryStream(p12), pswd.ToCharArray());
			X509CertificateEntry theEntry = null;
			AsymmetricKeyEntry theKeys = null;
			// The last key seen wins, paired with the first certificate of its own chain.
			foreach (string alias in store.Aliases)
			{
				if (!store.IsCertificateEntry(alias))
				{
					theKeys = store.GetKey(alias);
					theEntry = store.GetCertificateChain(alias)[0];
				}
			}
			if (theEntry != null && theKeys != null)
				return new AsymmetricCipherKeyPair(theEntry.Certificate.GetPublicKey(), theKeys.Key);
			return null;
		}

		/// <summary>
		/// Needs TheStore loaded. Prefers the first certificate of a key entry's chain, then any
		/// standalone certificate entry, else null.
		/// </summary>
		public X509CertificateEntry GetCert()
		{
			foreach (string alias in TheStore.Aliases)
			{
				if (TheStore.IsKeyEntry(alias))
				{
					var chain = TheStore.GetCertificateChain(alias);
					if (chain[0] != null)
						return chain[0];
				}
			}
			foreach (string alias in TheStore.Aliases)
			{
				if (TheStore.IsCertificateEntry(alias))
					return TheStore.GetCertificate(alias);
			}
			return null;
		}

		public AsymmetricKeyEntry GetKeys()
		{
			foreach (string alias in TheStore.Aliases)
			{
				if (!TheStore.IsCertificateEntry(alias))
					return TheStore.GetKey(alias);
			}
			return null;
		}

		/// <summary>
		/// The chain is theCert followed by CAcerts in order; null CAcerts means theCert alone.
		/// Each chain certificate is also stored under its subject DN text, so two with one subject
		/// leave a single entry.
		/// </summary>
		public static byte[] GenerateP12(X509Certificate theCert, AsymmetricKeyEntry keyEntry, string pswd, X509Certificate[] CAcerts)
		{
			var TheStore = new Pkcs12StoreBuilder().Build();
			int numberOfCerts = 1;
			if (CAcerts != null)
				numberOfCerts += CAcerts.Length;
			X509CertificateEntry[] TheChain = new X509CertificateEntry[numberOfCerts];
			TheChain[0] = new X509CertificateEntry(theCert);
			for (int i = 1; i < numberOfCerts; i++)
			{
				TheChain[i] = new X509CertificateEntry(CAcerts[i - 1]);
			}

			// The alias is the first subject alternative name's value, else the subject DN, plus "
			// Key"; a first SAN of "svc01" gives "svc01 Key".
			var nameList = TheChain[0].Certificate.GetSubjectAlternativeNames();
			string shortName = "";
			if (nameList != null)
			{
				foreach (var n in nameList)
				{
					shortName = ((ArrayList)n)[1].ToString();
					break;
				}
			}
			if (shortName.Length == 0)
				shortName = theCert.SubjectDN.ToString();
			shortName += " Key";

			TheStore.SetKeyEntry(shortName, keyEntry, TheChain);

			for (int i = 0; i < numberOfCerts; i++)
			{
				TheStore.SetCertificateEntry(TheChain[i].Certificate.CertificateStructure.Subject.ToString(), TheChain[i]);
			}

			var memStream = new System.IO.MemoryStream();
			// The SecureRandom used for salts while saving is seeded from GetRand(32).
			TheStore.Save(memStream, pswd.ToCharArray(), new SecureRandom(P12Utils.GetRand(32)));
			return memStream.ToArray();
		}

		public static byte[] GenerateP12(X509Certificate theCert, AsymmetricCipherKeyPair theKeyPair, string pswd, X509Certificate[] CAcerts)
		{
			AsymmetricKeyEntry keyEntry = new AsymmetricKeyEntry(theKeyPair.Private);
			return GenerateP12(theCert, keyEntry, pswd, CAcerts);
		}
		
		public byte[] GenerateP12( string pswd)
		{
			var memStream = new System.IO.MemoryStream();
			TheStore.Save(memStream, pswd.ToCharArray(), new SecureRandom());
			return memStream.ToArray();
		}

		/// <summary>
		/// Takes the password first, unlike the static overload. Keeps the loaded store only if
		/// some alias is not a certificate entry; a store of certificates alone leaves TheStore
		/// null.
		/// </summary>
		public void GetKeysFromP12( string passwd, byte[] p12 )
		{
			var memStream = new System.IO.MemoryStream(p12);
			TheStore = new Pkcs12Store(memStream, passwd.ToCharArray());
			bool found = false;
			foreach( string n in TheStore.Aliases)
			{
				if (!TheStore.IsCertificateEntry(n))
					found = true;
			}
			if (found)
				return;
			TheStore = null;
		}
	}
}
