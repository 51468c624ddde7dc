/*
 * Decodes an optional validity sequence into a not-before time and a not-after time. Either time
 * stays null when its tagged element is absent.
 */
using Org.BouncyCastle.Asn1;
using Org.BouncyCastle.Asn1.X509;
using Org.BouncyCastle.Utilities;


namespace ExternalSharedCFClassLibrary
{
    // RFC 4211 ;) (4.2 ControlSequence)
    //   OptionalValidity ::= SEQUENCE {
    //   notBefore  [0] Time OPTIONAL,
    //   notAfter   [1] Time OPTIONAL } --at least one must be present

    public class CFOptionalValidity
        : Asn1Encodable
    {
        internal Asn1Sequence seq;

        internal Time notBefore;
        internal Time notAfter;

        public CFOptionalValidity(Asn1Sequence aseq)
        {
            seq = aseq;

            // Elements are matched by tag number rather than position, so their order does not
            // matter. Tags other than 0 and 1 are ignored, and an untagged element throws on the
            // cast.
            for (int i = 0; i < seq.Count; i++)
            {
                Asn1TaggedObject to = (Asn1TaggedObject)seq[i];

                if (to.TagNo == 0) // notBefore
                    notBefore = Time.GetInstance(to, true);

                if (to.TagNo == 1) // notAfter
                    notAfter = Time.GetInstance(to, true);
            }
        }
        
        public override Asn1Object ToAsn1Object()
        {
            throw new System.Exception("ToAsn1Object() Not implemented");
        }
    }

}
