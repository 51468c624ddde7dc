/*
 * Round-trips CMC and CRMF structures between Bouncy Castle's ASN.1 types and the CF parser
 * classes. Each test builds DER with Bouncy Castle and usually passes it through TestPki.Reparse.
 * It then feeds the result to a CF constructor, asserts on the parsed fields, and in some cases
 * re-encodes to compare bytes. The static helpers share no state: PkiData, Status and
 * TemplateAttributes assemble the control and request pieces, and CrmfMessage signs a CRMF message
 * with a key pair from TestPki.
 */
using System;
using System.Linq;
using ExternalSharedCFClassLibrary;
using Org.BouncyCastle.Asn1;
using Org.BouncyCastle.Asn1.Cms;
using Org.BouncyCastle.Asn1.Crmf;
using Org.BouncyCastle.Asn1.X509;
using Org.BouncyCastle.Crypto;
using Org.BouncyCastle.Security;
using Org.BouncyCastle.X509;
using Xunit;
using PkcsContentInfo = Org.BouncyCastle.Asn1.Pkcs.ContentInfo;
using Time = Org.BouncyCastle.Asn1.X509.Time;

namespace Security.Tests
{
    public class CmcTests
    {
        /// <summary>
        /// Attribute type that TemplateAttributes puts on its name/value pair; the full-request
        /// test expects it back as the parsed attribute's TheType.
        /// </summary>
        static readonly DerObjectIdentifier NameValuePair = new DerObjectIdentifier("1.3.6.1.4.1.311.13.2.1");
        /// <summary>
        /// Type of the single regInfo entry that CrmfMessage adds in its full form; the CRMF test
        /// expects it back as crm.regInfo.type.
        /// </summary>
        static readonly DerObjectIdentifier Utf8Pairs = new DerObjectIdentifier("1.3.6.1.5.5.7.5.2.1");

        /// <summary>
        /// Builds an add-attributes control with one attribute whose value is a SEQUENCE of two BMP
        /// strings: the literal name "CertificateTemplate" and the template. It uses data reference
        /// 0 and one certificate reference 1, which equals the body part ID of the tagged requests
        /// built in these tests.
        /// </summary>
        static CFCmcAddAttributes TemplateAttributes(string template)
        {
            var pair = new DerSequence(new DerBmpString("CertificateTemplate"), new DerBmpString(template));
            var attribute = new CFAttribute(NameValuePair, new Asn1Encodable[] { pair });
            return new CFCmcAddAttributes(new DerInteger(0), new[] { new DerInteger(1) }, new[] { attribute });
        }

        /// <summary>
        /// Status info with body list [1]. A null text and a negative failInfo leave those optional
        /// fields null, and the last argument is always null. So Status(failed, "bad request", 2)
        /// carries status, list, text and failInfo 2, while Status(success) carries only status and
        /// list.
        /// </summary>
        static CF_CMCStatusInfo Status(CF_CMCStatusInfo.CFCMCStatus status, string text = null, int failInfo = -1)
        {
            return new CF_CMCStatusInfo(new DerInteger((int)status), new[] { new DerInteger(1) },
                text == null ? null : new DerUtf8String(text), failInfo < 0 ? null : new DerInteger(failInfo), null);
        }

        static DerSequence PkiData(Asn1Encodable request, bool filled, params Asn1Encodable[] controls)
        {
            var other = new DerSequence(new DerInteger(3), new DerObjectIdentifier("1.2.3.4"), new DerUtf8String("x"));
            var cms = new DerSequence(new DerInteger(4), new Org.BouncyCastle.Asn1.Pkcs.ContentInfo(CmsObjectIdentifiers.Data, new DerOctetString(new byte[] { 1 })));
            return new DerSequence(new DerSequence(controls), new DerSequence(request),
                filled ? new DerSequence(cms) : new DerSequence(), filled ? new DerSequence(other) : new DerSequence());
        }

        [Fact]
        public void ParseCmcFullPkiRequest()
        {
            var keys = TestPki.NewKeys();
            var p10 = TestPki.Request("CN=alice", keys);
            // Implicit tag [0] marks the request as a tagged certification request (body part ID 1
            // plus the PKCS#10). Tag [1], used in the CRMF test, marks a CRMF message instead,
            // which is read through Requests[0].crm.
            var tcr = new DerTaggedObject(false, 0, new DerSequence(new DerInteger(1), p10));
            // The controls get body part IDs 2 and 3, so Attributes[0] is the status control and
            // Attributes[1] the template control.
            var data = PkiData(tcr, false,
                new CFTaggedAttribute(new DerInteger(2), new[] { Status(CF_CMCStatusInfo.CFCMCStatus.success) }),
                new CFTaggedAttribute(new DerInteger(3), new[] { TemplateAttributes("User") }));

            var parsed = new CFPKIData(TestPki.Reparse(data));
            Assert.Equal(CFCMCObjectIdentifiers.StatusInfo, parsed.Attributes[0].AttrType);
            // Second control, its first add-attributes value, then that value's first attribute.
            var attr = parsed.Attributes[1].AddAttributes[0].Attributes[0];
            Assert.Equal(NameValuePair, attr.TheType);
            var pair = (Asn1Sequence)attr.TheValues[0];
            Assert.Equal("User", ((DerBmpString)pair[1]).GetString());
            Assert.Equal("CN=alice", parsed.Requests[0].taggedCertificationRequest.CertReq.GetCertificationRequestInfo().Subject.ToString());
            // Verify checks the PKCS#10 signature on the parsed request, so it fails if parsing
            // alters any byte of the signed part.
            Assert.True(parsed.Requests[0].taggedCertificationRequest.CertReq.Verify());
            Assert.Empty(parsed.cmsSequence);

            // encoded again and parsed back to the same content
            byte[] again = parsed.GetEncoded();
            // Parsing from raw bytes shows the encoding alone carries everything. Comparing the
            // second encoding with the first checks that encode and parse agree, and the PKCS#10
            // must come back byte for byte.
            var reparsed = new CFPKIData((Asn1Sequence)Asn1Object.FromByteArray(again));
            Assert.Equal(again, reparsed.GetEncoded());
            Assert.Equal(p10.GetEncoded(), reparsed.Requests[0].taggedCertificationRequest.CertReq.GetEncoded());

            // a control with an OID the class does not know refuses the whole PKIData
            var unknown = new DerSequence(new DerInteger(4), new DerObjectIdentifier("1.3.6.1.5.5.7.7.5"), new DerSet(new DerOctetString(new byte[] { 1 })));
            // Assert.Throws matches the exact type, so the constructor must throw System.Exception
            // itself, not a subclass, and its message must name the unknown OID.
            var ex = Assert.Throws<Exception>(() => new CFPKIData(TestPki.Reparse(PkiData(tcr, false, unknown))));
            Assert.Contains("1.3.6.1.5.5.7.7.5", ex.Message);

            // filled cms and other-message sequences
            var filled = new CFPKIData(TestPki.Reparse(PkiData(tcr, true)));
            Assert.Equal(4, filled.cmsSequence[0].bodyPartID.Value.IntValue);
            Assert.Equal("1.2.3.4", filled.otherMsgSequence[0].otherMsgType.Id);
        }

        [Fact]
        public void BuildAndParseCmcPkiResponse()
        {
            var statuses = new[] {
                Status(CF_CMCStatusInfo.CFCMCStatus.success),
                Status(CF_CMCStatusInfo.CFCMCStatus.failed, "bad request", 2),
                Status(CF_CMCStatusInfo.CFCMCStatus.pending, "waiting") };
            var controls = new[] {
                new CFTaggedAttribute(new DerInteger(1), statuses),
                new CFTaggedAttribute(new DerInteger(2), new[] { TemplateAttributes("Machine") }) };
            // Empty arrays leave the CMS and other-message sequences empty, which the parsed
            // response reports as an empty cmsSequence.
            var response = new CFPKIResponse(controls, new CFTaggedContentInfo[0], new CFOtherMsg[0]);

            var parsed = new CFPKIResponse(TestPki.Reparse(response));
            // the values travel in a DER SET, which orders them by encoding
            var infos = parsed.controlSequence[0].statusInfos.ToDictionary(i => i.CMCStatus.Value.IntValue);
            Assert.Equal(3, infos.Count);
            Assert.Null(infos[0].statusString);
            Assert.Equal("bad request", infos[2].statusString.GetString());
            Assert.Equal(2, infos[2].failInfo.Value.IntValue);
            Assert.Null(infos[3].failInfo);
            Assert.Equal("waiting", infos[3].statusString.GetString());
            // A failed status with failInfo 5 and no text checks that the two optional fields are
            // told apart when only the second is present.
            var bare = new CF_CMCStatusInfo(TestPki.Reparse(Status(CF_CMCStatusInfo.CFCMCStatus.failed, null, 5)));
            Assert.Null(bare.statusString);
            Assert.Equal(5, bare.failInfo.Value.IntValue);
            var pair = (Asn1Sequence)parsed.controlSequence[1].AddAttributes[0].Attributes[0].TheValues[0];
            Assert.Equal("Machine", ((DerBmpString)pair[1]).GetString());
            Assert.Empty(parsed.cmsSequence);
            // Both encodings are DER, so the set order is the same on each side and the bytes must
            // match exactly.
            Assert.Equal(response.GetEncoded(), parsed.GetEncoded());
        }

        [Fact]
        public void ParseOnlyCmcStructures()
        {
            var other = new CFOtherMsg(new DerSequence(new DerInteger(5), new DerObjectIdentifier("1.2.3"), new DerUtf8String("v")));
            Assert.Equal(5, other.bodyPartID.Value.IntValue);
            Assert.Equal("v", ((DerUtf8String)other.otherMsgValue).GetString());

            // BodyPartReference is a choice: a bare INTEGER fills bodyPartID, a SEQUENCE of
            // INTEGERs fills bodyPartPath, and the unused alternative stays null.
            var single = new CFBodyPartReference(new DerSequence(new DerInteger(7)));
            Assert.Equal(7, single.bodyPartID.Value.IntValue);
            Assert.Null(single.bodyPartPath);
            var path = new CFBodyPartReference(new DerSequence(new DerSequence(new DerInteger(1), new DerInteger(2))));
            Assert.Null(path.bodyPartID);
            Assert.Equal(new[] { 1, 2 }, path.bodyPartPath.Select(i => i.Value.IntValue));

            var failInfo = new CFExtendedFailInfo(new DerSequence(new DerObjectIdentifier("1.2.9"), new DerInteger(4)));
            Assert.Equal("1.2.9", failInfo.failInfoOID.Id);

            var content = new PkcsContentInfo(CmsObjectIdentifiers.Data, new DerOctetString(new byte[] { 1, 2 }));
            var tci = new CFTaggedContentInfo(TestPki.Reparse(new DerSequence(new DerInteger(8), content)));
            Assert.Equal(CmsObjectIdentifiers.Data, tci.contentInfo.ContentType);

            var atv = new CFAttributeTypeAndValue(new DerSequence(new DerObjectIdentifier("2.5.4.3"), new DerUtf8String("n")));
            Assert.Equal("2.5.4.3", atv.type.Id);

            // The critical flag is optional in an extension: with two elements the parser must
            // default it to false, with three it reads the BOOLEAN.
            var plain = new CFExtension(TestPki.Reparse(new DerSequence(X509Extensions.KeyUsage, new DerOctetString(new byte[] { 3 }))));
            Assert.False(plain.critical);
            var critical = new CFExtension(TestPki.Reparse(new DerSequence(X509Extensions.KeyUsage, DerBoolean.True, new DerOctetString(new byte[] { 3 }))));
            Assert.True(critical.critical);
            Assert.Equal(new byte[] { 3 }, critical.extnValue.GetOctets());

            // Fields in order: reference 1, certificate references 2 and 3, and one critical
            // KeyUsage extension.
            var add = new CFAddExtensions(TestPki.Reparse(new DerSequence(new DerInteger(1), new DerSequence(new DerInteger(2), new DerInteger(3)),
                new DerSequence(new DerSequence(X509Extensions.KeyUsage, DerBoolean.True, new DerOctetString(new byte[] { 3 }))))));
            Assert.Equal(2, add.certReferences.Length);
            Assert.True(add.extensions[0].critical);
            Assert.Throws<Exception>(() => add.GetEncoded());
        }

        /// <summary>
        /// Builds a CRMF message with request ID 7, the shown subject, the key pair's public key
        /// and a critical KeyUsage extension. In full form it also adds a validity period, a
        /// signing-key input naming an RFC 822 sender with the same public key, and one regInfo
        /// pair. Otherwise poposkInput and regInfo are null.
        /// </summary>
        static CertReqMsg CrmfMessage(AsymmetricCipherKeyPair keys, bool full)
        {
            var spki = SubjectPublicKeyInfoFactory.CreateSubjectPublicKeyInfo(keys.Public);
            var extensions = new X509Extensions(new System.Collections.Hashtable {
                { X509Extensions.KeyUsage, new X509Extension(true, new DerOctetString(new KeyUsage(KeyUsage.DigitalSignature))) } });
            var template = new CertTemplateBuilder().SetSubject(new X509Name("CN=bob")).SetPublicKey(spki).SetExtensions(extensions);
            if (full)
                template.SetValidity(new OptionalValidity(new Time(new DateTime(2030, 1, 2, 0, 0, 0, DateTimeKind.Utc)), new Time(new DateTime(2031, 1, 2, 0, 0, 0, DateTimeKind.Utc))));
            var request = new CertRequest(new DerInteger(7), template.Build(), null);
            var input = full ? new PopoSigningKeyInput(new GeneralName(GeneralName.Rfc822Name, "bob@example.com"), spki) : null;
            var signer = SignerUtilities.GetSigner("SHA256WITHRSA");
            signer.Init(true, keys.Private);
            // The proof signs the DER of the signing-key input when one exists and the DER of the
            // certificate request otherwise, matching what the POP signature covers in each form.
            byte[] signed = full ? input.GetDerEncoded() : request.GetDerEncoded();
            signer.BlockUpdate(signed, 0, signed.Length);
            var pop = new PopoSigningKey(input, new AlgorithmIdentifier(Org.BouncyCastle.Asn1.Pkcs.PkcsObjectIdentifiers.Sha256WithRsaEncryption), new DerBitString(signer.GenerateSignature()));
            var regInfo = full ? new[] { new AttributeTypeAndValue(Utf8Pairs, new DerUtf8String("key?value")) } : null;
            return new CertReqMsg(request, new ProofOfPossession(pop), regInfo);
        }

        [Fact]
        public void ParseCmcPkiDataWithCrmfRequest()
        {
            var keys = TestPki.NewKeys();
            // Tag [1] selects the CRMF alternative of the request choice; there are no controls
            // and the CMS and other sequences are empty.
            var data = PkiData(new DerTaggedObject(false, 1, CrmfMessage(keys, false)), false);

            var parsed = new CFPKIData(TestPki.Reparse(data));
            var crm = parsed.Requests[0].crm;
            Assert.Equal(7, crm.certReq.certReqId.Value.IntValue);
            Assert.Equal("CN=bob", crm.certReq.certTemplate.subject.ToString());
            // Encodings are compared rather than objects, so the key info must round-trip byte for
            // byte.
            Assert.Equal(SubjectPublicKeyInfoFactory.CreateSubjectPublicKeyInfo(keys.Public).GetEncoded(), crm.certReq.certTemplate.publicKey.GetEncoded());
            Assert.NotNull(crm.certReq.certTemplate.extensions.GetExtension(X509Extensions.KeyUsage));
            Assert.NotNull(crm.pop.signature);
            Assert.Null(crm.pop.signature.poposkInput);
            Assert.Equal(Org.BouncyCastle.Asn1.Pkcs.PkcsObjectIdentifiers.Sha256WithRsaEncryption, crm.pop.signature.algorithmIdentifier);
            Assert.Null(crm.regInfo);
        }

        [Fact]
        public void ParseCrmfRequestWithRegInfoValidityAndSender()
        {
            var keys = TestPki.NewKeys();
            // The full form is parsed directly as a CertReqMsg, without the PKIData wrapper.
            var crm = new CFCertReqMsg(TestPki.Reparse(CrmfMessage(keys, true)));
            Assert.Equal(Utf8Pairs, crm.regInfo.type);
            Assert.Equal(new DateTime(2030, 1, 2), crm.certReq.certTemplate.validity.notBefore.ToDateTime());
            Assert.Equal(new DateTime(2031, 1, 2), crm.certReq.certTemplate.validity.notAfter.ToDateTime());
            var input = crm.pop.signature.poposkInput;
            Assert.Equal("bob@example.com", input.senderorMAC.sender.Name.ToString());
            Assert.Null(input.senderorMAC.publicKeyMAC);
            // The key is rebuilt from the parsed SubjectPublicKeyInfo and must equal the original
            // public key parameters.
            Assert.Equal(keys.Public, PublicKeyFactory.CreateKey(input.publicKey));

            // the MAC alternative of the signing key input, and a key-encipherment proof
            var pkmac = new PKMacValue(new AlgorithmIdentifier(new DerObjectIdentifier("1.2.840.113533.7.66.13")), new DerBitString(new byte[] { 9 }));
            var mac = new CFPOPOSigningKeyInput(TestPki.Reparse(new PopoSigningKeyInput(pkmac, SubjectPublicKeyInfoFactory.CreateSubjectPublicKeyInfo(keys.Public)))).senderorMAC;
            Assert.Null(mac.sender);
            Assert.Equal("1.2.840.113533.7.66.13", mac.publicKeyMAC.algId.Id);
            Assert.Equal(new byte[] { 9 }, mac.publicKeyMAC.value.GetBytes());
            // Explicit tag [2] selects key encipherment in the proof-of-possession choice, and
            // inside it implicit tag [1] selects a subsequent-message INTEGER, here 0. Encoding
            // and reparsing hands the parser tagged objects as read from bytes.
            var encipherment = new CFProofOfPossession(Asn1Object.FromByteArray(new DerTaggedObject(true, 2, new DerTaggedObject(false, 1, new DerInteger(0))).GetEncoded()));
            Assert.Equal(0, encipherment.keyEncipherment.subsequentMessage.Value.IntValue);
        }
    }
}
