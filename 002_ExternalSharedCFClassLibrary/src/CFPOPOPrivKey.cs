using System;

using Org.BouncyCastle.Asn1;
using Org.BouncyCastle.Asn1.Utilities;
using Org.BouncyCastle.Utilities;


namespace ExternalSharedCFClassLibrary
{
    // RFC 4211 ;) (4.1 Proof of Possession (POP) Syntax)
    //        POPOPrivKey ::= CHOICE {
    //          thisMessage  [0] BIT STRING, -- Deprecated
    //            -- possession is proven in this message (which contains the private
    //            -- key itself (encrypted for the CA))
    //          subsequentMessage [1] SubsequentMessage,
    //          -- to fulfill requirement of the CA to receive the private key
    //          dhMAC        [2] BIT STRING,
    //            -- deprecated (this was not a good idea)
    //          agreeMAC     [3] PKMACValue,
    //          encryptedKey [4] EnvelopedData }
    // - exactly one of the thisMessage (if protecting keys used)
    //   ,subsequentMessage or encryptedKey fields shall be present

    public class CFPOPOPrivKey
      : Asn1Encodable
      , IAsn1Choice
    {
        internal DerBitString thisMessage;
        internal DerInteger subsequentMessage;
        internal DerBitString dhMAC;

        /// <summary>
        /// The argument must be a tagged object, or the first cast throws. Only tags 0, 1 and 2 set
        /// a field. Tags 3 and 4, and any other tag, leave all three fields null.
        /// </summary>
        public CFPOPOPrivKey(Asn1Encodable asn)
        {
            Asn1TaggedObject s = (Asn1TaggedObject)asn;

            if (s.TagNo == 0)
                thisMessage = DerBitString.GetInstance(s, false);

            if (s.TagNo == 1)
                subsequentMessage = DerInteger.GetInstance(s, false);

            if (s.TagNo == 2)
                dhMAC = DerBitString.GetInstance(s, false);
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
