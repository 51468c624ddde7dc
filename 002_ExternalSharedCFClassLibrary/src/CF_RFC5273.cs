using Org.BouncyCastle.Asn1;
using Org.BouncyCastle.Asn1.Utilities;
using Org.BouncyCastle.Utilities;


namespace ExternalSharedCFClassLibrary
{
    public class CF_CMCStatusInfo
        : Asn1Encodable
    {
        // RFC 5273 ;) (4.2.1 CMC Status Info)
        // CMCStatus ::= INTEGER {
        //       success               (0),
        //       -- you got exactly what you asked for
        //       failed                (2),
        //       -- you don't get it, more information elsewhere in the message
        //       pending               (3),
        //       -- the request is being processed, an additional response will be
        //       -- provided at a later time
        //       noSupport             (4),
        //       -- the requested operation is not supported
        //       confirmRequired       (5),
        //       -- the server requires confirmation to complete the request
        //       popRequired           (6),
        //       -- the server requires the requester generate a pop to complete the
        //       -- request
        //       partial               (7) }
        //       -- the server has fulfilled the request partially,
        //       -- additional responses may follow
        public enum CFCMCStatus
        {
            /// <summary>
            /// Value 1 is absent from the listed statuses. It is kept so each member equals its
            /// wire integer and casts need no mapping.
            /// </summary>
            success = 0,
            reserved = 1,
            failed = 2,
            pending = 3,
            noSupport = 4,
            confirmRequired = 5,
            popRequired = 6,
            partial = 7
        }

        //CMCStatusInfo ::= SEQUENCE { -- version 1
        //--<CMCStatus>
        //version INTEGER DEFAULT 0,
        //       cMCStatus CMCStatus,
        //       bodyList SEQUENCE SIZE(1..MAX) OF BodyPartID,
        //       -- to specify which requests have succeeded or failed
        //       statusString UTF8String OPTIONAL,
        //       -- provide additional human readable information,
        //       -- for example, if the client was unable to decode
        //       -- re-map the status number
        //       otherInfo CHOICE {
        //       failInfo   CMC-FailInfo,
        //       pendInfo   PendInfo } OPTIONAL }
        //       PendInfo ::= SEQUENCE {
        //          pendToken      OCTET STRING,
        //          pendTime       GeneralizedTime }

        internal Asn1Sequence seq;

        internal DerInteger CMCStatus;
        internal DerInteger[] bodyList;
        internal DerUtf8String statusString;
        internal DerInteger failInfo;
        internal CFPendInfo pendInfo;
        /// <summary>
        /// ch is the index of the next unread element. Status and bodyList are required, in that
        /// order. They may be followed by a status string and then one otherInfo element. The first
        /// element is always read as the status, so no version field is consumed.
        /// </summary>
        public CF_CMCStatusInfo(Asn1Sequence aseq)
        {
            seq = aseq;
            int ch = 0;
            CMCStatus = (DerInteger)seq[ch++];

            Asn1Sequence s = (Asn1Sequence)seq[ch++];
            bodyList = new DerInteger[s.Count];

            for (int i = 0; i < s.Count; i++)
            {
                bodyList[i] = (DerInteger)s[i];
            }

            // A UTF8 string in third place is the status string; otherwise otherInfo follows.
            if (seq.Count > ch && seq[ch] is DerUtf8String)
            {
                statusString = (DerUtf8String)seq[ch++];
            }

            if (seq.Count > ch)
            {
                // The otherInfo choice is decided by the status value. With failed (2) the element
                // is read as a fail-info integer, and with any other status it is read as pending
                // info.
                if (CMCStatus.Value.IntValue == (int) CFCMCStatus.failed) // 2
                {
                    failInfo = (DerInteger)seq[ch];
                }
                else
                {
                    pendInfo = new CFPendInfo((Asn1Sequence) seq[ch]);
                }
            }


        }

        /// <summary>
        /// A null bodyList becomes an empty array, so encoding always emits a body list sequence.
        /// </summary>
        public CF_CMCStatusInfo(DerInteger aCMCStatus, DerInteger[] abodyList, DerUtf8String astatusString, DerInteger afailInfo, CFPendInfo apendInfo)
        {
            CMCStatus = aCMCStatus;
            bodyList = abodyList;
            if (bodyList == null)
            {
                bodyList = new DerInteger[0];
            }
            statusString = astatusString;
            failInfo = afailInfo;
            pendInfo = apendInfo;
        }

        /// <summary>
        /// The order matches parsing: status, body list, optional string, then at most one of
        /// failInfo or pendInfo. If both are set, only failInfo is written.
        /// </summary>
        public override Asn1Object ToAsn1Object()
        {
            Asn1EncodableVector v = new Asn1EncodableVector(
                       CMCStatus);

            if (bodyList != null)
            {
                v.Add(new DerSequence(bodyList));
            }

            if (statusString != null)
            {
                v.Add(statusString);
            }

            if (failInfo != null)
            {
                v.Add(failInfo);
            }
            else if (pendInfo != null)
            {
                v.Add(pendInfo);
            }

            return new DerSequence(v);
        } 
    }

    public class CF_CMCStatusInfoV2
        : Asn1Encodable
    {
        //CMCStatusInfoV2 ::= SEQUENCE {      -- version 2
        //-<CMCStatus>
        //       cMCStatus          CMCStatus,
        //       bodyList           SEQUENCE SIZE(1..MAX) OF BodyPartReference,
        //       -- to specify which requests have succeeded or failed
        //       statusString       UTF8String OPTIONAL,
        //       -- provide additional human readable information,
        //       -- for example, if the client was unable to decode
        //       -- re-map the status number
        //       otherInfo          CHOICE {
        //          failInfo         CMC-FailInfo,
        //          pendInfo         PendInfo,
        //          extendedFailInfo SEQUENCE OF ExtendedFailInfo } OPTIONAL }

        internal Asn1Sequence seq;

        internal DerInteger CMCStatus;
        internal DerInteger[] bodyList;
        internal DerUtf8String statusString;
        internal CFOtherStatusInfo otherInfo;

        /// <summary>
        /// Only keeps the sequence, and no fields are filled.
        /// </summary>
        public CF_CMCStatusInfoV2(Asn1Sequence aseq)
        {
            seq = aseq;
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
