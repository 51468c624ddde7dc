/*
 * Decodes an other-message sequence by position: a body part ID, a message type OID, and a value
 * that is kept undecoded.
 */
using Org.BouncyCastle.Asn1;
using Org.BouncyCastle.Utilities;


namespace ExternalSharedCFClassLibrary
{
    // RFC 5272 ;) (4.2.1 Full PKI Response)
    // OtherMsg ::= SEQUENCE {
    //        bodyPartID            BodyPartID,
    //        otherMsgType          OBJECT IDENTIFIER,
    //        otherMsgValue         ANY DEFINED BY otherMsgType }

    public class CFOtherMsg
        : Asn1Encodable
    {
        internal Asn1Sequence seq;

        internal DerInteger bodyPartID;
        internal DerObjectIdentifier otherMsgType;
        internal Asn1Encodable otherMsgValue;

        public CFOtherMsg(Asn1Sequence aseq)
        {
            seq = aseq;

            // A sequence with fewer than three elements throws when indexed. A wrong type at index
            // 0 or 1 throws on the cast.
            bodyPartID = (DerInteger)seq[0];
            otherMsgType = (DerObjectIdentifier)seq[1];

            // The value is stored as a raw encodable because its type depends on otherMsgType, and
            // callers must interpret it.
            otherMsgValue = seq[2];
        }
        public override Asn1Object ToAsn1Object()
        {
            throw new System.Exception("ToAsn1Object() Not implemented");
        }
    }
}
