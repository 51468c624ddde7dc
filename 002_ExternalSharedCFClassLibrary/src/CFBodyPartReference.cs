/*
 * Decodes a body part reference, a CHOICE held as the first element of the given sequence, into
 * either a single integer ID or a path of integer IDs. Exactly one of the two fields is filled and
 * the other stays null; the raw sequence is kept in seq.
 */
using Org.BouncyCastle.Asn1;


namespace ExternalSharedCFClassLibrary
{
    // RFC 5274 ;) (5.1 BodyPartReference)
    // BodyPartReference ::= CHOICE {
    //        BodyPartID
    //        BodyPartPath }

    // BodyPartID ::= INTEGER (0..4294967295)
    //
    // BodyPartPath ::= SEQUENCE SIZE (1..MAX) OF BodyPartID -- Handled by BC
    public class CFBodyPartReference
        : Asn1Encodable
        , IAsn1Choice
    {
        internal Asn1Sequence seq;

        internal DerInteger bodyPartID;
        internal DerInteger[] bodyPartPath;

        public CFBodyPartReference(Asn1Sequence aseq)
        {
            seq = aseq;

            // The CHOICE is settled by type: an integer becomes the single ID. Anything else is
            // cast to a sequence, which throws if it is not one.
            if (seq[0] is DerInteger)
            {
                bodyPartID = (DerInteger)seq[0];
                return;
            }

            Asn1Sequence s = (Asn1Sequence)seq[0];

            // An empty inner sequence gives an empty path array, not null. Each element must be an
            // integer or the cast throws.
            bodyPartPath = new DerInteger[s.Count];

            for (int i = 0; i < s.Count; i++)
            {
                bodyPartPath[i] = (DerInteger)s[i];
            }
        }

        public override Asn1Object ToAsn1Object()
        {
            throw new System.Exception("ToAsn1Object() Not implemented");
        }
    }

}
