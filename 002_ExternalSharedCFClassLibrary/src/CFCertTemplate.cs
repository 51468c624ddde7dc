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
        /// Only the first element is examined. Its tag number picks the single field that gets set,
        /// and every other field stays null. A first element that is not tagged throws on the cast,
        /// and a tag above 9 sets nothing.
        /// </summary>
        public CFCertTemplate(Asn1Sequence aseq)
        {

            seq = aseq;

            switch (((Asn1TaggedObject)seq[0]).TagNo)
            {
                case 0: // version
                    version = (DerInteger)seq[0];
                    break;

                case 1: //serial Number
                    serialNumber = (DerInteger)seq[0];
                    break;

                case 2: //signingAlg
                    signingAlg = (DerObjectIdentifier)seq[0];
                    break;

                case 3: //issuer
                    issuer = (X509Name)seq[0];
                    break;

                case 4: //Validity
                    validity = new CFOptionalValidity((Asn1Sequence)seq[0]);
                    break;

                case 5: //subject
                    subject = (X509Name)seq[0];
                    break;

                case 6: //publicKey
                    publicKey = (SubjectPublicKeyInfo)seq[0];
                    break;

                case 7: //issuerUID
                    issuerUID = (DerBitString)seq[0];
                    break;

                case 8: //subjectUID
                    subjectUID = (DerBitString)seq[0];
                    break;

                case 9: //extensions
                    extensions = (X509Extensions)seq[0];
                    break;

            }
        }


        public override Asn1Object ToAsn1Object()
        {
            throw new System.Exception("ToAsn1Object() Not implemented");
        }
    }

}
