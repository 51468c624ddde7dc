/*
 * Makes RSA key pairs, X.509 v3 certificates and PKCS#10 requests with BouncyCastle for the tests.
 * Certificate signs with its own keys, which gives a self-signed certificate, unless issuer keys
 * are passed. The issuer name falls back to the subject name on its own, so both should be given
 * together for a certificate issued by another. Reparse encodes an ASN.1 object and parses it back
 * as a sequence.
 */
using System;
using System.Collections;
using Org.BouncyCastle.Asn1;
using Org.BouncyCastle.Asn1.X509;
using Org.BouncyCastle.Crypto;
using Org.BouncyCastle.Crypto.Generators;
using Org.BouncyCastle.Crypto.Operators;
using Org.BouncyCastle.Math;
using Org.BouncyCastle.Pkcs;
using Org.BouncyCastle.Security;
using Org.BouncyCastle.X509;

namespace Security.Tests
{
    /// <summary>Keys, certificates and requests made with BouncyCastle for the tests.</summary>
    static class TestPki
    {
        /// <summary>
        /// One shared random source is used for every key pair.
        /// </summary>
        static readonly SecureRandom Random = new SecureRandom();

        public static AsymmetricCipherKeyPair NewKeys()
        {
            var gen = new RsaKeyPairGenerator();
            gen.Init(new KeyGenerationParameters(Random, 1024));
            return gen.GenerateKeyPair();
        }

        public static X509Certificate Certificate(string subject, AsymmetricCipherKeyPair keys, string issuer = null,
            AsymmetricCipherKeyPair issuerKeys = null, string email = null, long serial = 0)
        {
            var gen = new X509V3CertificateGenerator();
            // A serial of 0 means the current UTC tick count is used instead.
            gen.SetSerialNumber(BigInteger.ValueOf(serial == 0 ? DateTime.UtcNow.Ticks : serial));
            gen.SetSubjectDN(new X509Name(subject));
            gen.SetIssuerDN(new X509Name(issuer ?? subject));
            // Validity runs from one day in the past to 30 days ahead, so a new certificate is
            // valid at once.
            gen.SetNotBefore(DateTime.UtcNow.AddDays(-1));
            gen.SetNotAfter(DateTime.UtcNow.AddDays(30));
            gen.SetPublicKey(keys.Public);
            if (email != null)
                gen.AddExtension(X509Extensions.SubjectAlternativeName, false, new GeneralNames(new GeneralName(GeneralName.Rfc822Name, email)));
            return gen.Generate(new Asn1SignatureFactory("SHA256WITHRSA", (issuerKeys ?? keys).Private));
        }

        public static Pkcs10CertificationRequest Request(string subject, AsymmetricCipherKeyPair keys)
        {
            // Self-signed with the request's own private key, with no attributes.
            return new Pkcs10CertificationRequest("SHA256WITHRSA", new X509Name(subject), keys.Public, null, keys.Private);
        }

        public static Asn1Sequence Reparse(Asn1Encodable o)
        {
            // The cast throws if the encoding does not parse back as a sequence.
            return (Asn1Sequence)Asn1Object.FromByteArray(o.GetEncoded());
        }
    }
}
