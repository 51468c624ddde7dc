using System;

using Org.BouncyCastle.Asn1;

namespace ExternalSharedCFClassLibrary
{
	/// <remarks>Object identifiers for CMC Control Attributes (RFC 5272 and 6402)</remarks>
	public abstract class CFCMCObjectIdentifiers
	{
		// id-cmc OBJECT IDENTIFIER ::= { id-pkix id-cmc(7) }
		internal const string ID_CMC = "1.3.6.1.5.5.7.7";

		/// <summary>
		/// The protected constructor on an abstract class means this type is never instantiated. It
		/// only holds shared OID constants.
		/// </summary>
		protected CFCMCObjectIdentifiers()
		{
		}

		//
		// OID Definitions in RFC5272
		//
		// id-cmc-statusInfo OBJECT IDENTIFIER ::= {id-cmc 1}
		public static readonly DerObjectIdentifier StatusInfo = new DerObjectIdentifier(ID_CMC + ".1");

		// id-cmc-identification OBJECT IDENTIFIER ::= {id-cmc 2}
		public static readonly DerObjectIdentifier identification = new DerObjectIdentifier(ID_CMC + ".2");

		// id-cmc-identityProof OBJECT IDENTIFIER ::= {id-cmc 3}
		public static readonly DerObjectIdentifier identityProof = new DerObjectIdentifier(ID_CMC + ".3");

		// id-cmc-dataReturn OBJECT IDENTIFIER ::= {id-cmc 4}
		public static readonly DerObjectIdentifier dataReturn = new DerObjectIdentifier(ID_CMC + ".4");

		// id-cmc-transactionId OBJECT IDENTIFIER ::= {id-cmc 5}
		public static readonly DerObjectIdentifier transactionId = new DerObjectIdentifier(ID_CMC + ".5");

		// id-cmc-senderNonce OBJECT IDENTIFIER ::= {id-cmc 6}
		public static readonly DerObjectIdentifier senderNonce = new DerObjectIdentifier(ID_CMC + ".6");

		// id-cmc-recipientNonce OBJECT IDENTIFIER ::= {id-cmc 7}
		public static readonly DerObjectIdentifier recipientNonce = new DerObjectIdentifier(ID_CMC + ".7");

		// id-cmc-addExtensions OBJECT IDENTIFIER ::= {id-cmc 8}
		public static readonly DerObjectIdentifier addExtensions = new DerObjectIdentifier(ID_CMC + ".8");

		// id-cmc-encryptedPOP OBJECT IDENTIFIER ::= {id-cmc 9}
		public static readonly DerObjectIdentifier encryptedPOP = new DerObjectIdentifier(ID_CMC + ".9");

		// id-cmc-decryptedPOP OBJECT IDENTIFIER ::= {id-cmc 10}
		public static readonly DerObjectIdentifier decryptedPOP = new DerObjectIdentifier(ID_CMC + ".10");

		// id-cmc-lraPOPWitness OBJECT IDENTIFIER ::= {id-cmc 11}
		public static readonly DerObjectIdentifier lraPOPWitness = new DerObjectIdentifier(ID_CMC + ".11");

		// id-cmc-getCert OBJECT IDENTIFIER ::= {id-cmc 15}
		public static readonly DerObjectIdentifier getCert = new DerObjectIdentifier(ID_CMC + ".15");

		// id-cmc-getCRL OBJECT IDENTIFIER ::= {id-cmc 16}
		public static readonly DerObjectIdentifier getCRL = new DerObjectIdentifier(ID_CMC + ".16");

		// id-cmc-revokeRequest OBJECT IDENTIFIER ::= {id-cmc 17}
		public static readonly DerObjectIdentifier revokeRequest = new DerObjectIdentifier(ID_CMC + ".17");

		// id-cmc-regInf OBJECT IDENTIFIER ::= {id-cmc 18}
		public static readonly DerObjectIdentifier regInfo = new DerObjectIdentifier(ID_CMC + ".18");

		// id-cmc-responseInfo OBJECT IDENTIFIER ::= {id-cmc 19}
		public static readonly DerObjectIdentifier responseInfo = new DerObjectIdentifier(ID_CMC + ".19");

		// id-cmc-queryPending OBJECT IDENTIFIER ::= {id-cmc 21}
		public static readonly DerObjectIdentifier queryPending = new DerObjectIdentifier(ID_CMC + ".21");

		// id-cmc-popLinkRandom OBJECT IDENTIFIER ::= {id-cmc 22}
		public static readonly DerObjectIdentifier popLinkRandom = new DerObjectIdentifier(ID_CMC + ".22");

		// id-cmc-popLinkWitness OBJECT IDENTIFIER ::= {id-cmc 23}
		public static readonly DerObjectIdentifier popLinkWitness = new DerObjectIdentifier(ID_CMC + ".23");

		// id-cmc-confirmCertAcceptance OBJECT IDENTIFIER ::= {id-cmc 24}
		public static readonly DerObjectIdentifier confirmCertAcceptance = new DerObjectIdentifier(ID_CMC + ".24");

		//
		// OID Definitions in RFC6402
		//

		// id-cmc-statusInfoV2 OBJECT IDENTIFIER ::= {id-cmc 25}
		public static readonly DerObjectIdentifier statusInfoV2 = new DerObjectIdentifier(ID_CMC + ".25");

		// id-cmc-trustedAnchors OBJECT IDENTIFIER ::= {id-cmc 26}
		public static readonly DerObjectIdentifier trustedAnchors = new DerObjectIdentifier(ID_CMC + ".26");

		// id-cmc-authData OBJECT IDENTIFIER         ::= {id-cmc 27}
		public static readonly DerObjectIdentifier authData = new DerObjectIdentifier(ID_CMC + ".27");

		// id-cmc-batchRequests OBJECT IDENTIFIER    ::= {id-cmc 28}
		public static readonly DerObjectIdentifier batchRequests = new DerObjectIdentifier(ID_CMC + ".28");

		// id-cmc-batchResponses OBJECT IDENTIFIER   ::= {id-cmc 29}
		public static readonly DerObjectIdentifier batchResponses = new DerObjectIdentifier(ID_CMC + ".29");

		// id-cmc-publishCert OBJECT IDENTIFIER      ::= {id-cmc 30}
		public static readonly DerObjectIdentifier publishCert = new DerObjectIdentifier(ID_CMC + ".30");

		// id-cmc-modCertTemplate OBJECT IDENTIFIER  ::= {id-cmc 31}
		public static readonly DerObjectIdentifier modCertTemplate = new DerObjectIdentifier(ID_CMC + ".31");

		// id-cmc-controlProcessed OBJECT IDENTIFIER ::= {id-cmc 32}
		public static readonly DerObjectIdentifier controlProcessed = new DerObjectIdentifier(ID_CMC + ".32");

		// id-cmc-popLinkWitnessV2 OBJECT IDENTIFIER ::= {id-cmc 33}
		public static readonly DerObjectIdentifier popLinkWitnessV2 = new DerObjectIdentifier(ID_CMC + ".33");

		// id-cmc-identityProofV2 OBJECT IDENTIFIER  ::= {id-cmc 34}
		public static readonly DerObjectIdentifier identityProofV2 = new DerObjectIdentifier(ID_CMC + ".34");

		//
		// OID Definitions in Microsoft specific CMC improvements
		//
		public static readonly DerObjectIdentifier addAttributes = new DerObjectIdentifier("1.3.6.1.4.1.311.10.10.1");
		/// <summary>
		/// These vendor OIDs sit outside the id-cmc arc, so they are written as full dotted strings
		/// rather than built from ID_CMC.
		/// </summary>
		public static readonly DerObjectIdentifier issuedCertHash = new DerObjectIdentifier("1.3.6.1.4.1.311.21.17");
		/// <summary>
		/// CFTaggedAttribute compares incoming types against these dotted Id strings. Changing any
		/// value here changes which control attributes parse.
		/// </summary>
		public static readonly DerObjectIdentifier encryptedKeyHash = new DerObjectIdentifier("1.3.6.1.4.1.311.21.21");
	}
}
