using Org.BouncyCastle.Asn1;
using Org.BouncyCastle.Utilities;


namespace ExternalSharedCFClassLibrary
{
    // RFC 5274 ;) (4.4.2 Pending Control)
    // PendInfo ::= SEQUENCE {
    //        pendToken      OCTET STRING,
    //        pendTime       GeneralizedTime }
    public class CFPendInfo
        : Asn1Encodable
    {
        internal Asn1Sequence seq;

        internal DerOctetString PendToken;
        internal DerGeneralizedTime PendTime;

        /// <summary>
        /// Only stores the sequence, so PendToken and PendTime stay null.
        /// </summary>
        public CFPendInfo(Asn1Sequence aseq)
        {
            seq = aseq;
        }

        public override Asn1Object ToAsn1Object()
        {
            throw new System.Exception("ToAsn1Object() Not implemented");
        }
    }

    // RFC 5274 ;) (4.5.1 OtherStatusInfo with Extended Failure Information)
    // OtherStatusInfo ::= SEQUENCE {
    //        failInfo CMC-FailInfo OPTIONAL,
    //        pendInfo PendInfo OPTIONAL,
    //        extendedFailInfo SEQUENCE OF ExtendedFailInfo OPTIONAL }
    //        -- one of the above fields must be present

    public class CFOtherStatusInfo
        : Asn1Encodable
    {
        internal Asn1Sequence seq;

        internal DerInteger failInfo;
        internal CFPendInfo pendInfo;
        internal CFExtendedFailInfo extendedFailInfo;

        /// <summary>
        /// Only stores the sequence, so all three fields stay null.
        /// </summary>
        public CFOtherStatusInfo(Asn1Sequence aseq)
        {
            seq = aseq;
        }

        public override Asn1Object ToAsn1Object()
        {
            throw new System.Exception("ToAsn1Object() Not implemented");
        }
    }

    // RFC 5274 ;) (4.5.1 OtherStatusInfo with Extended Failure Information)
    // ExtendedFailInfo ::= SEQUENCE {
    //        failInfoOID OBJECT IDENTIFIER,
    //        failInfoValue ANY DEFINED BY failInfoOID }

    public class CFExtendedFailInfo
        : Asn1Encodable
    {
        internal Asn1Sequence seq;

        internal DerObjectIdentifier failInfoOID;
        internal Asn1Encodable failInfoValue; //  This is defined by the failInfoOID as the name of the type changes accordingly.

        /// <summary>
        /// Expects the identifier first and the value second. The value stays untyped because its
        /// type depends on the identifier.
        /// </summary>
        public CFExtendedFailInfo(Asn1Sequence aseq)
        {
            seq = aseq;

            failInfoOID = (DerObjectIdentifier)seq[0];
            failInfoValue = (Asn1Encodable)seq[1];
        }

        public override Asn1Object ToAsn1Object()
        {
            throw new System.Exception("ToAsn1Object() Not implemented");
        }
    }
}
