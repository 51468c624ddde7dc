/*
 * Decodes a certificate template in which every field is optional and tagged, dispatching each
 * element on its tag number into one of ten fields. Validity is delegated to CFOptionalValidity,
 * and the raw sequence is kept in seq. Elements may come in any order, and a repeated tag
 * overwrites the earlier value.
 */
using System;

using Org.BouncyCastle.Asn1;
using Org.BouncyCastle.Asn1.X509;
using Org.BouncyCastle.Utilities;


namespace ExternalSharedCFClassLibrary
{
    public class CFCertTemplate
        : Asn1Encodable
    {
        internal Asn1Sequence seq;

        internal DerInteger version;
        internal DerInteger serialNumber;
        internal DerObjectIdentifier signingAlg;
        internal X509Name issuer;
        internal CFOptionalValidity validity;
        internal X509Name subject;
        internal SubjectPublicKeyInfo publicKey;
        internal DerBitString issuerUID;
        internal DerBitString subjectUID;
        internal X509Extensions extensions;

        /// <summary>
        /// Every element is tagged, and its tag number picks the field it fills; absent fields
        /// stay null and a tag above 9 sets nothing. Name and Time are CHOICEs, so their tags are
        /// explicit; the others are implicit.
        /// </summary>
        public CFCertTemplate(Asn1Sequence aseq)
        {

            seq = aseq;

            foreach (Asn1Encodable e in seq)
            {
                // Each element must be a tagged object; an untagged element throws on this cast,
                // before the tag number is read.
                Asn1TaggedObject t = (Asn1TaggedObject)e;
                switch (t.TagNo)
                {
                    case 0: // version
                        version = DerInteger.GetInstance(t, false);
                        break;

                    case 1: //serial Number
                        serialNumber = DerInteger.GetInstance(t, false);
                        break;

                    case 2: //signingAlg
                        // Only the algorithm OID is kept; any algorithm parameters in the
                        // identifier are dropped.
                        signingAlg = AlgorithmIdentifier.GetInstance(t, false).Algorithm;
                        break;

                    case 3: //issuer
                        issuer = X509Name.GetInstance(t, true);
                        break;

                    case 4: //Validity
                        // The implicit tag is unwrapped to the inner sequence here.
                        // CFOptionalValidity then reads its own explicitly tagged times from that
                        // sequence.
                        validity = new CFOptionalValidity(Asn1Sequence.GetInstance(t, false));
                        break;

                    case 5: //subject
                        subject = X509Name.GetInstance(t, true);
                        break;

                    case 6: //publicKey
                        // The tag replaces the key info's outer SEQUENCE tag, so it is read
                        // implicitly and decoded straight into the algorithm and key bits.
                        publicKey = SubjectPublicKeyInfo.GetInstance(t, false);
                        break;

                    case 7: //issuerUID
                        issuerUID = DerBitString.GetInstance(t, false);
                        break;

                    case 8: //subjectUID
                        subjectUID = DerBitString.GetInstance(t, false);
                        break;

                    case 9: //extensions
                        extensions = X509Extensions.GetInstance(t, false);
                        break;

                }
            }
        }


        public override Asn1Object ToAsn1Object()
        {
            throw new System.Exception("ToAsn1Object() Not implemented");
        }
    }

}
