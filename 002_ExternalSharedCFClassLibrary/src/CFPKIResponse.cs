/*
 * Holds a PKI response as three arrays: tagged attributes, tagged content infos and other
 * messages. The arrays are either decoded from a three-element sequence or supplied directly.
 * ToAsn1Object writes them back as a sequence of three inner sequences, in that same order.
 */
using Org.BouncyCastle.Asn1;
using Org.BouncyCastle.Utilities;


namespace ExternalSharedCFClassLibrary
{
    public class CFPKIResponse
        : Asn1Encodable
    {
        internal Asn1Sequence seq;

        internal CFTaggedAttribute[] controlSequence;
        internal CFTaggedContentInfo[] cmsSequence;
        internal CFOtherMsg[] otherMsgSequence;

        public CFPKIResponse(Asn1Sequence aseq)
        {
            seq = aseq;

            // All three parts must be present as sequences at indexes 0, 1 and 2, even when empty.
            // An empty part gives an empty array, while a missing part throws when indexed.
            Asn1Sequence s = (Asn1Sequence)seq[0];

            controlSequence = new CFTaggedAttribute[s.Count];

            for (int i = 0; i < s.Count; i++)
            {
                controlSequence[i] = new CFTaggedAttribute((Asn1Sequence)s[i]);
            }

            s = (Asn1Sequence)seq[1];

            cmsSequence = new CFTaggedContentInfo[s.Count];

            for (int i = 0; i < s.Count; i++)
            {
                cmsSequence[i] = new CFTaggedContentInfo((Asn1Sequence)s[i]);
            }

            s = (Asn1Sequence)seq[2];

            otherMsgSequence = new CFOtherMsg[s.Count];

            for (int i = 0; i < s.Count; i++)
            {
                otherMsgSequence[i] = new CFOtherMsg((Asn1Sequence)s[i]);
            }
           
        }

        /// <summary>
        /// Here the arrays are stored as given and no source sequence exists, so seq stays null.
        /// </summary>
        public CFPKIResponse(CFTaggedAttribute[] acontrolSequence, CFTaggedContentInfo[] acmsSequence, CFOtherMsg[] aotherMsgSequence)
        {
            controlSequence = acontrolSequence;
            cmsSequence = acmsSequence;
            otherMsgSequence = aotherMsgSequence;
        }

        public override Asn1Object ToAsn1Object()
        {
            // Each array becomes one inner sequence, keeping its element order. The encoding of
            // every element comes from that element's own ToAsn1Object.
            Asn1EncodableVector v = new Asn1EncodableVector(controlSequence);
            Asn1EncodableVector v1 = new Asn1EncodableVector(cmsSequence);
            Asn1EncodableVector v2 = new Asn1EncodableVector(otherMsgSequence);

            return new DerSequence(new DerSequence(v), new DerSequence(v1), new DerSequence(v2));
        }

    }
}
