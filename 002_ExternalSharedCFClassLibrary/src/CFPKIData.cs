/*
 * Turns a DER-decoded CMC PKIData structure into a tree of typed objects and, for some nodes,
 * encodes it back. CFPKIData splits its four-element SEQUENCE into arrays of control attributes,
 * tagged requests, tagged content infos and other messages. Each array element is handed to its
 * own class. CFTaggedAttribute chooses statusInfo or Microsoft addAttributes parsing by OID.
 * CFTaggedRequest chooses between a PKCS#10 request and a CRMF CertReqMsg by tag, and the latter
 * descends through proof of possession to the signing key input. Parsing is all done in
 * constructors by positional casts, so malformed input surfaces as cast or index exceptions.
 */
using System;
using Org.BouncyCastle.Asn1;
using Org.BouncyCastle.Crypto;
using Org.BouncyCastle.Pkcs;
using Org.BouncyCastle.Asn1.X509;

namespace ExternalSharedCFClassLibrary
{
	/// <summary>
	/// Holds the four PKIData sequences as arrays. The parsing constructor fills all four arrays,
	/// and ToAsn1Object reads all four back in the same order.
	/// </summary>
	public class CFPKIData : Asn1Encodable
	{
		// internal declarations
		internal Asn1Sequence seq;
		internal CFTaggedAttribute[] controlSequence;
		internal CFTaggedRequest[] reqSequence;
		internal CFTaggedContentInfo[] cmsSequence;
		internal CFOtherMsg[] otherMsgSequence;

		// external access

		public CFTaggedRequest[] Requests
		{
			get { return reqSequence; }
		}
		public CFTaggedAttribute[] Attributes
		{
			get { return controlSequence;}
		}


		/// <summary>
		/// Leaves all four arrays null; ToAsn1Object enumerates each one, so every array must be
		/// assigned before encoding.
		/// </summary>
		public CFPKIData()
		{}

		/// <summary>
		/// Expects seq[0..3] in PKIData order, each a SEQUENCE; a non-sequence element throws
		/// InvalidCastException and fewer than four elements throws on indexing. Example: a message
		/// with one control and one PKCS#10 request yields arrays of lengths 1, 1, 0, 0.
		/// </summary>
		public CFPKIData(
			Asn1Sequence	aseq
			)
		{
			seq = aseq;

			Asn1Sequence s = (Asn1Sequence)seq[0];
			controlSequence = new CFTaggedAttribute[s.Count];
			for (int t = 0; t < s.Count; t ++)
			{
				// Each control must be a SEQUENCE, and CFTaggedAttribute throws on any OID other
				// than statusInfo or addAttributes, so one unknown control aborts the whole parse.
				controlSequence[t] = new CFTaggedAttribute((Asn1Sequence)s[t]);
			}
			Asn1Sequence s1 =  (Asn1Sequence)seq[1];
			reqSequence = new CFTaggedRequest[s1.Count];

			for (int r = 0; r < s1.Count; r ++)
			{
				// Passed uncast because each element is a context-tagged CHOICE that
				// CFTaggedRequest unwraps itself.
				reqSequence[r] = new CFTaggedRequest(s1[r]);
			}


			Asn1Sequence s2 =  (Asn1Sequence)seq[2];
			cmsSequence = new CFTaggedContentInfo[s2.Count];
			for(int c = 0; c < s2.Count; c ++)
			{
				cmsSequence[c] = new CFTaggedContentInfo((Asn1Sequence)s2[c]);
			}

			Asn1Sequence s3 =  (Asn1Sequence)seq[3];
			otherMsgSequence = new CFOtherMsg[s3.Count];
			for(int m = 0; m < s3.Count; m ++)
			{
				otherMsgSequence[m] = new CFOtherMsg((Asn1Sequence)s3[m]);
			}	
			
		}

		/**
		 * <pre>
		 * ControlSequence    SEQUENCE SIZE (0..MAX) OF
		 *                         TaggedAttribute
		 *  
		 * TaggedRequest ::= CHOICE {
		 *      tcr           [0] TaggedCertificationRequest,
		 *      crm           [1] CertReqMsg }
		 * 
		 * CmsSequence        SEQUENCE SIZE (0..MAX) OF
		 *                         TaggedContentInfo
		 * 
		 * OtherMsgSequence   SEQUENCE SIZE (0..MAX) OF
		 *                         OtherMsg
		 * 
		 * PKIData ::= SEQUENCE {
		 *     controlSequence    SEQUENCE SIZE(0..MAX) OF TaggedAttribute,
		 *     reqSequence        SEQUENCE SIZE(0..MAX) OF TaggedRequest,
		 *     cmsSequence        SEQUENCE SIZE(0..MAX) OF TaggedContentInfo,
		 *     otherMsgSequence   SEQUENCE SIZE(0..MAX) OF OtherMsg }
		 * </pre>
		 */
		public Org.BouncyCastle.Asn1.Asn1SetParser GetTaggedAttribute()
		{
			return null;
		}



		/// <summary>
		/// Rebuilds the outer SEQUENCE of four SEQUENCEs in the order the parsing constructor reads
		/// them; an empty array becomes an empty SEQUENCE rather than being omitted, keeping the
		/// four positions fixed.
		/// </summary>
		public override Asn1Object ToAsn1Object()
		{
			 Asn1EncodableVector cs = new Asn1EncodableVector();
			foreach (CFTaggedAttribute c in this.controlSequence)
            {
                cs.Add(c);
            }
			 Asn1EncodableVector trs = new Asn1EncodableVector();
			foreach (CFTaggedRequest t in this.reqSequence)
            {
                trs.Add(t);
            }
			 Asn1EncodableVector cmss = new Asn1EncodableVector();
			foreach (CFTaggedContentInfo c in this.cmsSequence)
            {
                cmss.Add(c);
            }
			 Asn1EncodableVector oms = new Asn1EncodableVector();
			foreach (CFOtherMsg om in this.otherMsgSequence)
            {
                oms.Add(om);
            }
			return new DerSequence(
				new DerSequence(cs),
				new DerSequence(trs),
				new DerSequence(cmss),
				new DerSequence(oms));
		}

	}

	/// <summary>
	/// Reads an add-extensions control positionally: a body part reference INTEGER, a SEQUENCE of
	/// certificate reference INTEGERs and a SEQUENCE of extensions. ToAsn1Object throws, so
	/// instances can be read but not re-encoded.
	/// </summary>
	public class CFAddExtensions :
		Asn1Encodable
	{
		//
		// Internal declarations
		//
		internal Asn1Sequence seq;
		internal DerInteger pkiDataReference;
		internal DerInteger[] certReferences;
		internal CFExtension[] extensions;

		internal CFAddExtensions(Asn1Sequence aseq)
		{
			seq = aseq;

			// DerInteger
			pkiDataReference = (DerInteger) seq[0];

			// Sequence (DerInteger)
			Asn1Sequence s = (Asn1Sequence) seq[1];
			certReferences = new DerInteger[s.Count];
			for(int i = 0; i < s.Count; i ++)
			{
				// Every reference must already be a DerInteger; any other element type makes the
				// cast throw.
				certReferences[i] = (DerInteger) s[i];
			}

			// Sequence (Extension)
			s = (Asn1Sequence) seq[2];
			extensions = new CFExtension[s.Count];
			for(int i = 0; i < s.Count; i ++)
			{
				extensions[i] = new CFExtension((Asn1Sequence) s[i]);
			}
			
		}
		
		public override Asn1Object ToAsn1Object()
		{
			throw new Exception("ToAsn1Object() Not implemented");
		}
	}

	/// <summary>
	/// An attribute as a type OID plus a SET of values, kept as undecoded encodables.
	/// </summary>
	public class CFAttribute :
		Asn1Encodable
	{
		//
		// Internal declarations
		//
		internal Asn1Sequence seq;
		internal DerObjectIdentifier theType;
		internal Asn1Encodable[] theValues;

		//
		// External access declarations
		//
		public DerObjectIdentifier TheType
		{
			get { return theType; }
		}
		public Asn1Encodable[] TheValues
		{
			get { return theValues; }
		}

		public CFAttribute(Asn1Sequence aseq)
		{
			seq = aseq;

			int i = 0;

			// DerObjectIdentifier
			theType = (DerObjectIdentifier) seq[i ++];

			// Asn1Set
			Asn1Set s = (Asn1Set) seq[i ++];
			// Copies the set's elements into an array in the set's own order, so TheValues can be
			// indexed without keeping the set.
			theValues = new Asn1Encodable[s.Count];
			for(int c = 0; c < s.Count; c ++)
			{
				theValues[c] = s[c];
			}
		}

		public CFAttribute(
			DerObjectIdentifier atheType,
			Asn1Encodable[] atheValues
			)
		{
			theType = atheType;
			theValues = atheValues;
			// A null values array becomes an empty one, so ToAsn1Object emits an empty SET instead
			// of failing.
			if (theValues == null)
			{
				// construct some stuff
				theValues = new Asn1Encodable[0];
			}
		}
		
		/// <summary>
		/// Mirrors the parsing constructor: SEQUENCE { type, SET OF values }.
		/// </summary>
		public override Asn1Object ToAsn1Object()
		{
			Asn1EncodableVector cs = new Asn1EncodableVector(theType);
			cs.Add(new DerSet(theValues));
			return new DerSequence(cs);
		}
	}

	/// <summary>
	/// An X.509 extension: identifier OID, optional criticality BOOLEAN and value OCTET STRING.
	/// </summary>
	public class CFExtension :
		Asn1Encodable
	{
		//
		// Internal declarations
		//
		internal Asn1Sequence seq;
		internal DerObjectIdentifier extnId;
		internal bool critical;
		internal DerOctetString extnValue;

		internal CFExtension(Asn1Sequence aseq)
		{
			seq = aseq;

			int i = 0;

			// DERObjectIdentifier
			extnId = (DerObjectIdentifier) seq[i ++];

			// Presence of the BOOLEAN is inferred from the element count. {oid, TRUE, octets} has
			// 3 elements, so critical becomes true and extnValue is read from index 2. {oid,
			// octets} has 2, so critical keeps its default false and extnValue comes from index 1.
			if(seq.Count > 2)
			{
				// DerBoolean Optional
				DerBoolean b = (DerBoolean) seq[i ++];
				critical = b.IsTrue;
			}

			// DerOctetString
			extnValue = (DerOctetString) seq[i ++];
		}
		
		public override Asn1Object ToAsn1Object()
		{
			throw new Exception("ToAsn1Object() Not implemented");
		}
	}

	/// <summary>
	/// Payload of the addAttributes control: a body part reference, certificate references and a
	/// SET of attributes to attach.
	/// </summary>
	public class CFCmcAddAttributes :
		Asn1Encodable
	{
		//
		// Internal declarations
		//
		internal Asn1Sequence seq;
		internal DerInteger pkiDataReference;
		internal DerInteger[] certReferences;
		internal CFAttribute[] attributes;

		//
		// External access declarations
		//
		public CFAttribute[] Attributes
		{
			get { return attributes; }
		}

		public CFCmcAddAttributes(Asn1Sequence aseq)
		{
			seq = aseq;

			// DerInteger
			pkiDataReference = (DerInteger) seq[0];
			Asn1Sequence s = (Asn1Sequence) seq[1];
			certReferences = new DerInteger[s.Count];
			for(int i = 0; i < s.Count; i ++)
			{
				certReferences[i] = (DerInteger) s[i];
			}

			// Asn1Set
			Asn1Set b = (Asn1Set) seq[2];

			attributes = new CFAttribute[b.Count];
			for(int i = 0; i < b.Count; i ++)
			{
				// Each member of the SET must be a SEQUENCE that CFAttribute can parse as OID plus
				// value SET.
				attributes[i] = new CFAttribute((Asn1Sequence) b[i]);
			}
		}
		
		/// <summary>
		/// A null certReferences array is replaced by an empty one; attributes is stored as given,
		/// null included.
		/// </summary>
		public CFCmcAddAttributes(
			DerInteger		apkiDataReference,
			DerInteger[]	acertReferences,
			CFAttribute[]		aattributes)
		{
			pkiDataReference = apkiDataReference;
			certReferences = acertReferences;
			if (certReferences == null)
			{
				// construct some stuff
				certReferences = new DerInteger[0];
			}
			attributes = aattributes;
		}

		/// <summary>
		/// Elements are appended in reading order; the null checks drop a missing field instead of
		/// failing, so null attributes yields a two-element SEQUENCE.
		/// </summary>
		public override Asn1Object ToAsn1Object()
		{
			Asn1EncodableVector cs = new Asn1EncodableVector(pkiDataReference);

			if (certReferences != null)
			{
				cs.Add(new DerSequence(certReferences));
			}

			if (attributes != null)
			{
				cs.Add(new DerSet(attributes));
			}

			return new DerSequence(cs);
		}
	}

	/// <summary>
	/// A CMC control: body part id, type OID and value SET. For the two recognised OIDs the values
	/// are also decoded into a typed array.
	/// </summary>
	public class CFTaggedAttribute :
		Asn1Encodable
	{
		//
		// Internal declarations
		//
		internal Asn1Sequence seq;
		internal DerInteger bodyPartID;
		internal DerObjectIdentifier attrType;

		internal DerSet attrValues;
		internal CF_CMCStatusInfo[] statusInfos;
		internal CFCmcAddAttributes[] addAttributes;

		//
		// External access declarations
		//
		public DerObjectIdentifier AttrType
		{
			get { return attrType; }
		}
		public CFCmcAddAttributes[] AddAttributes
		{
			get { return addAttributes; }
		}

		public CFTaggedAttribute(Asn1Sequence aseq)
		{
			seq = aseq;

			// DerInteger
			bodyPartID = (DerInteger) seq[0];

			// DerObjectIdentifier
			attrType = (DerObjectIdentifier) seq[1];

			// DerSet
			attrValues = (DerSet) seq[2];

			// Dispatches on the dotted OID string. Exactly one of statusInfos or addAttributes
			// gets filled and the other stays null. Any other type throws; for example, a
			// transactionId control ending in .5 stops parsing here.
			if (attrType.Id == CFCMCObjectIdentifiers.StatusInfo.Id)
			{
				statusInfos = new CF_CMCStatusInfo[((Asn1Set) attrValues).Count];
				for(int i = 0; i < attrValues.Count; i ++)
				{
					statusInfos[i] = new CF_CMCStatusInfo((Asn1Sequence) ((Asn1Set) attrValues)[i]);
				}
			}
			else
				if (attrType.Id == CFCMCObjectIdentifiers.addAttributes.Id)
			{
				addAttributes = new CFCmcAddAttributes[((Asn1Set) attrValues).Count];
				for(int i = 0; i < attrValues.Count; i ++)
				{
					addAttributes[i] = new CFCmcAddAttributes((Asn1Sequence) ((Asn1Set) attrValues)[i]);
				}
			}
			else
			{
				throw new Exception("Unknown Object Identifier " + attrType.Id);
			}
		}
		
		/// <summary>
		/// Stores the values as given without decoding them, so AddAttributes stays null even when
		/// aattrType is the addAttributes OID.
		/// </summary>
		public CFTaggedAttribute(
			DerInteger		abodyPartID,
			DerObjectIdentifier		aattrType,
			DerSet		aattrValues
			)
		{
			bodyPartID = abodyPartID;
			attrType = aattrType;
			attrValues = aattrValues;
		}

		/// <summary>
		///  constructor for statusInfos
		/// </summary>
		public CFTaggedAttribute(
			DerInteger abodyPartID,
			CF_CMCStatusInfo[] astatusInfos
			)
		{
			bodyPartID = abodyPartID;
			// Builds a new identifier from StatusInfo's string, which is equal by value to the
			// shared static one.
			attrType = new DerObjectIdentifier(CFCMCObjectIdentifiers.StatusInfo.Id);
			statusInfos =  astatusInfos;
			attrValues = new DerSet(statusInfos);
		}
		
		public CFTaggedAttribute(
			DerInteger abodyPartID,
			CFCmcAddAttributes[] aaddAttributes
			)
		{
			bodyPartID = abodyPartID;
			attrType = CFCMCObjectIdentifiers.addAttributes;
			addAttributes = aaddAttributes;
			// attrValues is derived from the same array, so the encoded SET reflects exactly the
			// addAttributes passed in.
			attrValues = new DerSet(aaddAttributes);
		}
		
		/// <summary>
		/// Only attrValues is encoded; the typed arrays are not consulted, so editing them after
		/// construction does not change the output.
		/// </summary>
		public override Asn1Object ToAsn1Object()
		{
			return new DerSequence(bodyPartID, attrType, attrValues);
		}
	}

	/// <summary>
	/// CHOICE between a PKCS#10 request under tag [0] and a CRMF CertReqMsg under tag [1].
	/// </summary>
	public class CFTaggedRequest : Asn1Encodable, IAsn1Choice
	{
		internal CFTaggedCertificationRequest tcr;
		internal CFCertReqMsg crm;
		//
		// External access declarations
		//
		public CFTaggedCertificationRequest taggedCertificationRequest
		{
			get { return tcr; }
		}

		internal CFTaggedRequest(Asn1Encodable asn)
		{
			// The cast throws if the element is not tagged. A tag other than 0 or 1 leaves both
			// fields null, so ToAsn1Object later throws and taggedCertificationRequest returns
			// null.
			Asn1TaggedObject o = (Asn1TaggedObject) asn;

			if (o.TagNo == 0)
			{
				tcr = new CFTaggedCertificationRequest((Asn1Sequence) o.GetObject());
			}
			if (o.TagNo == 1)
			{
				crm = new CFCertReqMsg((Asn1Sequence) o.GetObject());
			}
		}
		
		public override Asn1Object ToAsn1Object()
		{
			if (tcr != null)
			{
				// Re-wraps with explicit tagging under the same tag number the choice was read
				// from.
				return new DerTaggedObject(true, 0, tcr);
			}
			if (crm != null)
			{
				return new DerTaggedObject(true, 1, crm);
			}
			throw new Exception("ToAsn1Object() Invalid TaggedRequest");
		}
	}

	/// <summary>
	/// A PKCS#10 request paired with the body part id that CMC controls use to refer to it.
	/// </summary>
	public class CFTaggedCertificationRequest :
		Asn1Encodable
	{
		//
		// Internal declarations
		//
		internal Asn1Sequence seq;
		internal DerInteger bodyPartID;
		internal Pkcs10CertificationRequest certificationRequest;

		//
		// External access declarations
		//
		public Pkcs10CertificationRequest CertReq
		{
			get { return certificationRequest; }
		}

		public CFTaggedCertificationRequest(Asn1Sequence aseq)
		{
			seq = aseq;

			// DerInteger
			bodyPartID = (DerInteger) seq[0];

			// Pkcs10CertificationRequest Sequence
			certificationRequest = new Pkcs10CertificationRequest((Asn1Sequence) seq[1]);
		}
		
		public override Asn1Object ToAsn1Object()
		{
			return new DerSequence(bodyPartID, certificationRequest);
		}
	}

	public class CFSubjectPublicKeyInfo :
		Asn1Encodable
	{
		//
		// Internal declarations
		//
		internal Asn1Sequence seq;
		internal DerObjectIdentifier algorithm;
		internal DerBitString subjectPublicKey;

		public override Asn1Object ToAsn1Object()
		{
			throw new Exception("ToAsn1Object() Not implemented");
		}
	}

	public class CFCertReqMsg :
		Asn1Encodable
	{
		//
		// Internal declarations
		//
		internal Asn1Sequence seq;
		internal CFCertRequest	certReq;
		internal CFProofOfPossession	pop;

		internal CFAttributeTypeAndValue regInfo;

		/// <summary>
		/// certReq is required; the optional popo (a tagged CHOICE) and regInfo (a SEQUENCE OF
		/// AttributeTypeAndValue, of which the first is kept) are read when present.
		/// </summary>
		public CFCertReqMsg(Asn1Sequence aseq)
		{
			seq = aseq;
			//
			// CertReq
			//
			certReq = new CFCertRequest((Asn1Sequence) seq[0]);
			// Every element after certReq is classified by type alone. A tagged element is taken
			// as popo, and anything else must be a SEQUENCE whose index 0 exists, so an empty
			// regInfo sequence throws. A later element of the same kind overwrites an earlier one.
			for (int i = 1; i < seq.Count; i++)
			{
				// ProofOfPossession
				if (seq[i] is Asn1TaggedObject)
					pop = new CFProofOfPossession(seq[i]);
				// AttributeTypeAndValue Sequence Optional
				else
					regInfo = new CFAttributeTypeAndValue((Asn1Sequence) ((Asn1Sequence) seq[i])[0]);
			}
		}
		
		public override Asn1Object ToAsn1Object()
		{
			throw new Exception("ToAsn1Object() Not implemented");
		}
	}

	public class CFAttributeTypeAndValue :
		Asn1Encodable
	{
		//
		// Internal declarations
		//
		internal Asn1Sequence seq;
		internal DerObjectIdentifier type;
		internal Asn1Encodable value;

		/// <summary>
		/// The value is kept as a raw encodable; interpreting it depends on the type OID.
		/// </summary>
		public CFAttributeTypeAndValue(Asn1Sequence aseq)
		{
			seq = aseq;
			// DerObjectIdentifier
			type = (DerObjectIdentifier) seq[0];
			value = seq[1];
		}
		
		public override Asn1Object ToAsn1Object()
		{
			throw new Exception("ToAsn1Object() Not implemented");
		}
	}

	public class CFProofOfPossession :
		Asn1Encodable, IAsn1Choice
	{
		//
		// Internal declarations
		//
		internal bool raVerified;
		internal CFPOPOSigningKey signature;
		internal CFPOPOPrivKey keyEncipherment;
		internal CFPOPOPrivKey keyAgreement;

		/// <summary>
		/// The tag picks the alternative. [0] only sets raVerified, without reading the content.
		/// [1] reads the tagged content implicitly as the POPOSigningKey SEQUENCE. [2] and [3] pass
		/// the inner object on to CFPOPOPrivKey. Any other tag leaves every field unset without
		/// error.
		/// </summary>
		public CFProofOfPossession(
			Asn1Encodable asn
			)
		{
			Asn1TaggedObject o = (Asn1TaggedObject) asn;

			switch(o.TagNo)
			{
				case 0 :
					raVerified = true;
	break;
				case 1 :
					signature = new CFPOPOSigningKey(Asn1Sequence.GetInstance(o, false));
	break;
				case 2 :
					keyEncipherment = new CFPOPOPrivKey(o.GetObject());
	break;
				case 3 :
					keyAgreement = new CFPOPOPrivKey(o.GetObject());
	break;
default:
	break;
			}
			
		}
		
		public override Asn1Object ToAsn1Object()
		{
			throw new Exception("ToAsn1Object() Not implemented");
		}
	}

	public class CFPOPOSigningKey :
		Asn1Encodable
	{
		//
		// Internal declarations
		//
		internal Asn1Sequence seq;
		internal CFPOPOSigningKeyInput poposkInput;
		internal DerObjectIdentifier algorithmIdentifier;
		internal DerBitString signature;

		/// <summary>
		/// Index i tracks the optional leading [0] element. With it present, the algorithm sits at
		/// 1 and the signature at 2; without it, at 0 and 1. The algorithm parameters are dropped.
		/// </summary>
		public CFPOPOSigningKey(Asn1Sequence aseq)
		{
			seq = aseq;
			int i = 0;

			// POPOSigningKeyInput [0] Optional
			if (seq[i] is Asn1TaggedObject)
				poposkInput = new CFPOPOSigningKeyInput(Asn1Sequence.GetInstance((Asn1TaggedObject) seq[i ++], false));

			// AlgorithmIdentifier, of which the algorithm OID is kept
			algorithmIdentifier = AlgorithmIdentifier.GetInstance(seq[i ++]).Algorithm;

			// DerBitString
			signature = (DerBitString) seq[i];
		}
		
		public override Asn1Object ToAsn1Object()
		{
			throw new Exception("ToAsn1Object() Not implemented");
		}
	}

	public class CFPOPOSigningKeyInput :
		Asn1Encodable
	{
		//
		// Internal declarations
		//
		internal Asn1Sequence seq;
		internal CFGeneralNamePKMACValue senderorMAC;
		internal SubjectPublicKeyInfo publicKey;

		/// <summary>
		/// Position 0 is the sender or MAC CHOICE and position 1 is the key;
		/// SubjectPublicKeyInfo.GetInstance from the library converts the raw sequence.
		/// </summary>
		public CFPOPOSigningKeyInput(Asn1Sequence aseq)
		{
			seq = aseq;

			// CHOICE
			// Sender GeneralName or publicKeyMAC PKMACValue
			senderorMAC = new CFGeneralNamePKMACValue(seq[0]);

			// SubjectPublicKeyInfo
			publicKey = SubjectPublicKeyInfo.GetInstance(seq[1]);
		}
		
		public override Asn1Object ToAsn1Object()
		{
			throw new Exception("ToAsn1Object() Not implemented");
		}
	}

	public class CFGeneralNamePKMACValue :
		Asn1Encodable, IAsn1Choice
	{
		//
		// Internal declarations
		//
		internal GeneralName sender;
		internal CFPKMACValue publicKeyMAC;

		public CFGeneralNamePKMACValue(
			Asn1Encodable asn
			)
		{
			// sender is [0] GeneralName, explicit as GeneralName is a CHOICE; publicKeyMAC is an
			// untagged SEQUENCE.
			if (asn is Asn1TaggedObject)
			{
				// GetObject strips the outer [0], and GeneralName.GetInstance then resolves which
				// GeneralName alternative is present from its own tag.
				sender = GeneralName.GetInstance(((Asn1TaggedObject) asn).GetObject());
			}
			else
			{
				// Any untagged element must be a SEQUENCE, or the cast throws.
				publicKeyMAC = new CFPKMACValue((Asn1Sequence) asn);
			}
			
		}
		
		public override Asn1Object ToAsn1Object()
		{
			throw new Exception("ToAsn1Object() Not implemented");
		}
	}
}
