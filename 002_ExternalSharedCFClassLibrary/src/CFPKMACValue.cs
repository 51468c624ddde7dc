using Org.BouncyCastle.Asn1;
using Org.BouncyCastle.Asn1.Utilities;
using Org.BouncyCastle.Asn1.X509;
using Org.BouncyCastle.Utilities;


namespace ExternalSharedCFClassLibrary
{
    // RFC 4211 ;) (4.1 Proof of Possession (POP) Syntax)
    //        PKMACValue ::= SEQUENCE {
    //          AlgorithmIdentifier, -- algorithm value shall be
    //                               -- id-PasswordBasedMac {1 2 840 113533 7 66 13}
    //                               -- parameter value is PBMParameter
    //          value        BIT STRING
    //        }

    public class CFPKMACValue
      : Asn1Encodable
    {
        internal Asn1Sequence seq;

        internal DerObjectIdentifier algId;
        internal DerBitString value;

        /// <summary>
        /// Expects at least two elements: an algorithm identifier, of which the algorithm OID is
        /// kept, then a bit string. A shorter sequence throws when indexed, and other element
        /// types throw on the cast.
        /// </summary>
        public CFPKMACValue(Asn1Sequence aseq)
        {
            seq = aseq;

            algId = AlgorithmIdentifier.GetInstance(seq[0]).Algorithm;
            value = (DerBitString)seq[1];

        }

        /// <summary>
        /// Encoding back is not supported, so any call throws.
        /// </summary>
        public override Asn1Object ToAsn1Object()
        {
            throw new System.Exception("ToAsn1Object() Not implemented");
        }
    }
}
