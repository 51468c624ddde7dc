/*
 * Decodes a certificate request by position. The integer request ID is at index 0 and the template
 * at index 1, which is handed to CFCertTemplate. Optional controls at index 2 are each decoded by
 * CFAttributeTypeAndValue.
 */
using Org.BouncyCastle.Asn1;
using Org.BouncyCastle.Asn1.Utilities;
using Org.BouncyCastle.Utilities;


namespace ExternalSharedCFClassLibrary
{
    public class CFCertRequest
        : Asn1Encodable
    {
        internal Asn1Sequence seq;

        internal DerInteger certReqId;
        internal CFCertTemplate certTemplate;
        internal CFAttributeTypeAndValue[] controls;

        public CFCertRequest(Asn1Sequence aseq)
        {
            seq = aseq;

            certReqId = (DerInteger)seq[0];

            certTemplate = new
                CFCertTemplate((Asn1Sequence)seq[1]);

            // With only two elements, controls stays null rather than becoming an empty array.
            // Elements past index 2 are ignored.
            if (seq.Count > 2)
            {
                Asn1Sequence s = (Asn1Sequence)seq[2];

                controls = new CFAttributeTypeAndValue[s.Count];

                for (int i = 0; i < s.Count; i++)
                {
                    controls[i] = new CFAttributeTypeAndValue((Asn1Sequence)s[i]);
                }

            }
        }

        public override Asn1Object ToAsn1Object()
        {
            throw new System.Exception("ToAsn1Object() Not implemented");
        }
    }
}
