using System;

using Org.BouncyCastle.Asn1;
using Org.BouncyCastle.Asn1.Pkcs;
using Org.BouncyCastle.Utilities;


namespace ExternalSharedCFClassLibrary
{
    // RFC 5272 ;) (4.2.1 Full PKI Response)
    // PKIResponse ::= SEQUENCE {
    //    controlSequence    SEQUENCE SIZE(0..MAX) OF TaggedAttribute,
    //    cmsSequence        SEQUENCE SIZE(0..MAX) OF TaggedContentInfo,
    //    otherMsgSequence   SEQUENCE SIZE(0..MAX) OF OtherMsg
    // }

    public class CFTaggedContentInfo
        : Asn1Encodable
    {
        internal Asn1Sequence seq;

        internal DerInteger bodyPartID;
        internal ContentInfo contentInfo;

        /// <summary>
        /// Expects the body part id first and the content info second. Fewer than two elements
        /// throws.
        /// </summary>
        public CFTaggedContentInfo(Asn1Sequence aseq)
        {
            seq = aseq;

            bodyPartID = (DerInteger)seq[0];
            // The payload contains data like other structures
            contentInfo = ContentInfo.GetInstance(seq[1]);
        }

        /// <summary>
        /// Built from parts, so seq stays null.
        /// </summary>
        public CFTaggedContentInfo(DerInteger abodyPartID, ContentInfo acontentInfo)
        {
            bodyPartID = abodyPartID;
            // The payload contains data like other structures
            contentInfo = acontentInfo;
        }

        public override Asn1Object ToAsn1Object()
        {
            throw new System.Exception("ToAsn1Object() Not implemented");
        }
    }
}
