/*
 * Defines the XML-serializable messages carried between roles. CDPKICAMessage is the envelope: a
 * verb in TheMessage plus a payload in messageData, typed as the abstract CDPKIQMessage, and each
 * typed constructor pairs one payload class with its verb. The base constructor stamps a new GUID,
 * the caller's AuthZClass, free text and a UTC start time; the two response classes then overwrite
 * the GUID with the one they are given. XmlSerializer writes public field names and enum member
 * names, so renaming a field or enum member changes the XML and breaks messages already queued.
 */
using System;

namespace IxbeTec
{
	/// <summary>
	/// Base Q Classes
	/// </summary>
	[Serializable]
	[System.Xml.Serialization.XmlInclude(typeof(VELVODEXPublishCRLMessage))]
	[System.Xml.Serialization.XmlInclude(typeof(VELVODEXRenewCACertsMessage))]
	[System.Xml.Serialization.XmlInclude(typeof(VELVODEXModifyCertificateProfileMessage))]
	[System.Xml.Serialization.XmlInclude(typeof(VELVODEXEndEEntityCertificateEnrollMessage))]
	[System.Xml.Serialization.XmlInclude(typeof(VELVODEXContactEncryptionCertEnrollMessage))]
	[System.Xml.Serialization.XmlInclude(typeof(VELVODEXRevokeCertificateMessage))]
	[System.Xml.Serialization.XmlInclude(typeof(VELVODEXCreateCAMessage))]
	[System.Xml.Serialization.XmlInclude(typeof(VELVODEXDeleteArchivedKeyMessage))]
	[System.Xml.Serialization.XmlInclude(typeof(VELVODEXGetP12Message))]
	[System.Xml.Serialization.XmlInclude(typeof(VELVODEXGetP12MessageResponse))]
	[System.Xml.Serialization.XmlInclude(typeof(VELVODEXGenericMessageResponse))]
	[System.Xml.Serialization.XmlInclude(typeof(VELVODEXContactDeleteMessage))]
	[System.Xml.Serialization.XmlInclude(typeof(CDPKICAConfigMessage))]
	public abstract class CDPKIQMessage
	{
		/// <summary>
		/// The XmlInclude list above lets XmlSerializer write and read each subclass through
		/// messageData; a new message class left off it makes serialization throw
		/// InvalidOperationException.
		/// </summary>
		public string MyGuid;
		public AuthZClass MyAuthZ;
		public string info;

		/// <summary>
		/// Set in UTC by the full constructor; the parameterless one leaves it at DateTime.MinValue
		/// until deserialization fills it.
		/// </summary>
		public DateTime startTime;
		public CDPKIQMessage() { } // Necessary for deserialization
		public CDPKIQMessage(AuthZClass authz, string iinfo)
		{
			MyGuid = System.Guid.NewGuid().ToString();
			MyAuthZ = authz;
			info = iinfo;
			startTime = DateTime.UtcNow;
		}
	}

	/// <summary>
	/// Specific message classes
	/// </summary>
	[Serializable]
	public class VELVODEXPublishCRLMessage : CDPKIQMessage
	{
		public string CA_Name;
		public bool forcePublish;

		public VELVODEXPublishCRLMessage() { } // Necessary for deserialization
		/// <summary>
		/// aca goes to CA_Name, force to forcePublish, and info to the base class.
		/// </summary>
		public VELVODEXPublishCRLMessage(AuthZClass authz, string aca, bool force, string info) : base(authz, info)
		{
			CA_Name = aca;
			forcePublish = force;
		}

	}

	/// <summary>
	/// Unlike most messages here, names the CA by CA_Name rather than a CA_ID field.
	/// </summary>
	[Serializable]
	public class VELVODEXRenewCACertsMessage : CDPKIQMessage
	{
		public string CA_Name;

		public VELVODEXRenewCACertsMessage() { } // Necessary for deserialization
		public VELVODEXRenewCACertsMessage(AuthZClass authz, string aca, string info) : base(authz, info)
		{
			CA_Name = aca;
		}
	}

	[Serializable]
	public class VELVODEXModifyCertificateProfileMessage : CDPKIQMessage
	{
		public string CA_ID;
		public string certProfile;
		public string desc;
		public string oid;
		public bool isca;
		public int subjectNameContents;
		public int certlifedays;
		public int certexpirydays;
		public int ku;
		public string ekus;
		public string policies;
		public string extensions;
		public bool IncRevInfo;
		public bool archive;
		public bool publish;
		public string enroll;
		public string approve;
		public bool machine;
		public bool system;

		public VELVODEXModifyCertificateProfileMessage() { } // Necessary for deserialization
		/// <summary>
		/// Copies all nineteen arguments unchanged into the same-named fields, with no checks on
		/// the int values such as ku or the day counts.
		/// </summary>
		public VELVODEXModifyCertificateProfileMessage(AuthZClass authz, string aCA_ID, string acertProfile, string adesc, string aoid,
			bool aisca, int asubjectNameContents, int acertlifedays, int acertexpirydays, int aku,
			string aekus, string apolicies, string aextensions, bool aIncRevInfo, bool aarchive, bool apublish, string aenroll, string aapprove, bool amachine, bool asystem, string info)
			: base(authz, info)
		{
			CA_ID = aCA_ID;
			certProfile = acertProfile;
			desc = adesc;
			oid = aoid;
			isca = aisca;
			subjectNameContents = asubjectNameContents;
			certlifedays = acertlifedays;
			certexpirydays = acertexpirydays;
			ku = aku;
			ekus = aekus;
			policies = apolicies;
			extensions = aextensions;
			IncRevInfo = aIncRevInfo;
			archive = aarchive;
			publish = apublish;
			enroll = aenroll;
			approve = aapprove;
			machine = amachine;
			system = asystem;
		}
	}

	[Serializable]
	public class VELVODEXCreateCAMessage : CDPKIQMessage
	{
		public string newCA_ID;

		public MeldavelCAEnums.CATier tier;
		public bool ECC;
		public string IssuuingCAName;
		public bool IncludeOCSP;

		public VELVODEXCreateCAMessage() { } // Necessary for deserialization

		/// <summary>
		/// The new CA is named by newCA_ID and its issuer by IssuuingCAName; ECC and IncludeOCSP
		/// are copied from aecc and includeOCSP.
		/// </summary>
		public VELVODEXCreateCAMessage(AuthZClass authz, string anewcaid, MeldavelCAEnums.CATier atier, bool aecc, string aissuingca, bool includeOCSP, string info)
			: base(authz, info)
		{
			newCA_ID = anewcaid;
			tier = atier;
			ECC = aecc;
			IssuuingCAName = aissuingca;
			IncludeOCSP = includeOCSP;
		}
	}

	[Serializable]
	public class VELVODEXEndEEntityCertificateEnrollMessage : CDPKIQMessage
	{
		public bool ECC;
		public string certificateprofilename;
		public int Keylength;

		public string p10;
		
		public string comment;

		public VELVODEXEndEEntityCertificateEnrollMessage() { } // Necessary for deserialization
		/// <summary>
		/// keylength comes last, after info, though Keylength is declared near the top.
		/// </summary>
		public VELVODEXEndEEntityCertificateEnrollMessage(AuthZClass authz, bool aECC, string acertificateprofilename, string ap10, string acomment, string info, int keylength)
			: base(authz, info)
		{
			ECC = aECC;
			certificateprofilename = acertificateprofilename;
			p10 = ap10;
			comment = acomment;
			Keylength = keylength;
		}
	}

	[Serializable]
	public class VELVODEXContactEncryptionCertEnrollMessage : CDPKIQMessage
	{
		public string ContactEmail;
		public VELVODEXContactEncryptionCertEnrollMessage() { } // Necessary for deserialization
		public VELVODEXContactEncryptionCertEnrollMessage(AuthZClass authz, string contactemail, string info)
			: base(authz, info)
		{
			// Lowercased here, so a null contactemail throws; deserialized messages keep whatever
			// case the XML holds.
			ContactEmail = contactemail.ToLower();
		}
	}

	[Serializable]
	public class VELVODEXContactDeleteMessage : CDPKIQMessage
	{
		public string ContactEmail;
		public VELVODEXContactDeleteMessage() { } // Necessary for deserialization
		public VELVODEXContactDeleteMessage(AuthZClass authz, string contactemail, string info)
			: base(authz, info)
		{
			// Lowercased the same way as the enroll message, so both carry the address in one
			// case.
			ContactEmail = contactemail.ToLower();
		}
	}

	[Serializable]
	public class VELVODEXRevokeCertificateMessage : CDPKIQMessage
	{
		public string Serial;
		public string CA_ID;

		public MeldavelCAEnums.RevocationReason revocationReason;

		public VELVODEXRevokeCertificateMessage() { } // Necessary for deserialization
		/// <summary>
		/// Identifies the certificate by CA_ID and Serial text; caid precedes serial in the
		/// arguments.
		/// </summary>
		public VELVODEXRevokeCertificateMessage(AuthZClass authz, string caid, string serial, MeldavelCAEnums.RevocationReason myrevocationReason, string info)
			: base(authz, info)
		{
			CA_ID = caid;
			Serial = serial;
			revocationReason = myrevocationReason;
		}
	}

	[Serializable]
	public class VELVODEXDeleteArchivedKeyMessage : CDPKIQMessage
	{
		public string Serial;
		public string CA_ID;
		
		public VELVODEXDeleteArchivedKeyMessage() { } // Necessary for deserialization
		/// <summary>
		/// Same CA_ID and Serial pair as the revoke message, with no reason.
		/// </summary>
		public VELVODEXDeleteArchivedKeyMessage(AuthZClass authz, string caid, string serial, string info)
			: base(authz, info)
		{
			CA_ID = caid;
			Serial = serial;
		}
	}
	[Serializable]
	public class VELVODEXGetP12Message : CDPKIQMessage
	{
		public string Serial;
		public string CA_ID;

		public P12Format Format;
		
		public VELVODEXGetP12Message() { } // Necessary for deserialization
		/// <summary>
		/// Format is a P12Format value, written in the XML by member name.
		/// </summary>
		public VELVODEXGetP12Message(AuthZClass authz, string caid, string serial, P12Format format, string info)
			: base(authz, info)
		{
			CA_ID = caid;
			Serial = serial;
			Format = format;
		}
	}

	[Serializable]
	public class VELVODEXGetP12MessageResponse : CDPKIQMessage
	{
		public string Password;
		public string CertProfile;
		public bool ECC;
		public byte[] P12FullChain;
		public byte[] P12EECert;
		public byte[] Cert;
		public byte[] CMCResponse;
		public string MyMessage;
		public int MyStatus;
		public VELVODEXGetP12MessageResponse() { } // Necessary for deserialization

		/// <summary>
		/// Passes null info to the base, then replaces the fresh GUID with guid. The byte[] fields
		/// are written as base64 text by XmlSerializer.
		/// </summary>
		public VELVODEXGetP12MessageResponse(AuthZClass authz, string guid, string password, byte[] p12Full, byte[] p12Cert, string certprofile, bool eCC, byte[] cert, byte[] cmcResp, string msg, int stat)
			: base(authz, null)
		{
			MyGuid = guid;
			Password = password;
			P12FullChain = p12Full;
			P12EECert = p12Cert;
			CertProfile = certprofile;
			ECC = eCC;
			Cert = cert;
			CMCResponse = cmcResp;
			MyMessage = msg;
			MyStatus = stat;
		}
	}

	[Serializable]
	public class VELVODEXGenericMessageResponse : CDPKIQMessage
	{
		public string MyMessage;
		public int MyStatus;

		public VELVODEXGenericMessageResponse() { } // Necessary for deserialization
		/// <summary>
		/// Like the P12 response, takes guid instead of generating one and sends null info.
		/// </summary>
		public VELVODEXGenericMessageResponse(AuthZClass authz, string guid, string myMessage, int myStatus)
			: base(authz, null)
		{
			MyGuid = guid;
			MyMessage = myMessage;
			MyStatus = myStatus;
		}
	}

	[Serializable]
	public class CDPKICAConfigMessage : CDPKIQMessage
	{
		public string CA_ID;
		public MeldavelCAEnums.IDProviders IDProviders;
		public bool AllowUserRevoke;
		public bool AllowUserKeyDelete;
		public string Description;
		/// <summary>
		/// XmlSerializer needs this parameterless constructor, like those of the other classes.
		/// </summary>
		public CDPKICAConfigMessage() { }
		public CDPKICAConfigMessage(AuthZClass authz, string caid, MeldavelCAEnums.IDProviders idProviders, bool allowUserRevoke, bool allowUserKeyDelete, string description, string info ) 
			: base(authz, info)
		{
			CA_ID = caid;
			IDProviders = idProviders;
			AllowUserRevoke = allowUserRevoke;
			AllowUserKeyDelete = allowUserKeyDelete;
			Description = description;
		}
	}

	/// <summary>
	/// CDPKICAMessage is the base Serializer class used to implement Q communications between roles
	/// </summary>
	[Serializable]
	public class CDPKICAMessage
	{
		/// <summary>
		/// Each verb has a typed constructor below except ApproveRequest, which can only be set
		/// through the verb-only constructor, leaving messageData null.
		/// </summary>
		public enum VELVODEXMessageVerb
		{
			PublishCRL,
			RenewCACerts,
			ModifyCertificateProfile,
			CreateCA,
			EndEEntityCertificateEnroll,
			RevokeCertificate,
			DeleteArchivedKey,
			GetP12,
			GetP12Response,
			ContactEncryptionCertEnroll,
			GenericMessage,
			ContactDelete,
			ApproveRequest,
			CAConfig,
		}

		public VELVODEXMessageVerb TheMessage;
		/// <summary>
		/// Declared as the abstract base; XmlSerializer writes the concrete type as an xsi:type
		/// attribute, which needs the XmlInclude list on CDPKIQMessage.
		/// </summary>
		public CDPKIQMessage messageData;

		public CDPKICAMessage() { } // Necessary for deserialization

		/// <summary>
		/// messageData stays null, so the receiver gets the verb alone.
		/// </summary>
		public CDPKICAMessage(VELVODEXMessageVerb verb)
		{
			TheMessage = verb;
		}
		public CDPKICAMessage(VELVODEXPublishCRLMessage data)
		{
			TheMessage = VELVODEXMessageVerb.PublishCRL;
			messageData = data;
		}
		public CDPKICAMessage(VELVODEXRenewCACertsMessage data)
		{
			TheMessage = VELVODEXMessageVerb.RenewCACerts;
			messageData = data;
		}
		public CDPKICAMessage(VELVODEXModifyCertificateProfileMessage data)
		{
			TheMessage = VELVODEXMessageVerb.ModifyCertificateProfile;
			messageData = data;
		}
		public CDPKICAMessage(VELVODEXCreateCAMessage data)
		{
			TheMessage = VELVODEXMessageVerb.CreateCA;
			messageData = data;
		}
		public CDPKICAMessage(VELVODEXEndEEntityCertificateEnrollMessage data)
		{
			TheMessage = VELVODEXMessageVerb.EndEEntityCertificateEnroll;
			messageData = data;
		}
		public CDPKICAMessage(VELVODEXRevokeCertificateMessage data)
		{
			TheMessage = VELVODEXMessageVerb.RevokeCertificate;
			messageData = data;
		}
		public CDPKICAMessage(VELVODEXDeleteArchivedKeyMessage data)
		{
			TheMessage = VELVODEXMessageVerb.DeleteArchivedKey;
			messageData = data;
		}
		public CDPKICAMessage(VELVODEXGetP12Message data)
		{
			TheMessage = VELVODEXMessageVerb.GetP12;
			messageData = data;
		}
		public CDPKICAMessage(VELVODEXGetP12MessageResponse data)
		{
			TheMessage = VELVODEXMessageVerb.GetP12Response;
			messageData = data;
		}
		public CDPKICAMessage(VELVODEXContactEncryptionCertEnrollMessage data)
		{
			TheMessage = VELVODEXMessageVerb.ContactEncryptionCertEnroll;
			messageData = data;
		}
		public CDPKICAMessage(VELVODEXContactDeleteMessage data)
		{
			TheMessage = VELVODEXMessageVerb.ContactDelete;
			messageData = data;
		}
		public CDPKICAMessage(CDPKICAConfigMessage data)
		{
			TheMessage = VELVODEXMessageVerb.CAConfig;
			messageData = data;
		}
		/// <summary>
		/// Pairs the GenericMessage verb with VELVODEXGenericMessageResponse.
		/// </summary>
		public CDPKICAMessage(VELVODEXGenericMessageResponse data)
		{
			TheMessage = VELVODEXMessageVerb.GenericMessage;
			messageData = data;
		}
	};

}
