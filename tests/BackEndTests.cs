/*
 * Runs the back end through xUnit facts, one concern per fact: the OCSP responder end to end over
 * table storage, the SCEP and P12 helpers, the authorisation rules, the worker-queue message round
 * trip, and the cache handler. Every fact starts from Storage.Init in the constructor. The facts
 * share storage, so most of them build CA and profile names from a fresh Guid, and their rows do
 * not collide with earlier runs or other facts. The OCSP fact has a required order: it stores the
 * responder entry, refreshes the cache, and only then asks questions.
 */
using System;
using System.Collections;
using System.Diagnostics;
using System.Linq;
using System.Security.Claims;
using IxbeTec;
using Org.BouncyCastle.Asn1;
using Org.BouncyCastle.Asn1.Ocsp;
using Org.BouncyCastle.Asn1.X509;
using Org.BouncyCastle.Math;
using Org.BouncyCastle.Ocsp;
using Org.BouncyCastle.Pkcs;
using Org.BouncyCastle.X509;
using Xunit;
using Verb = IxbeTec.CDPKICAMessage.VELVODEXMessageVerb;
using Perm = IxbeTec.MeldavelCAEnums.CAPermissions;

namespace Security.Tests
{
    public class BackEndTests
    {
        /// <summary>
        /// xUnit builds a new instance for each fact, so Storage.Init runs before every test, not
        /// once per class.
        /// </summary>
        public BackEndTests() { Storage.Init(); }

        /// <summary>
        /// Collects all trace output while it is attached, so a test can assert on what the code
        /// logged. WriteLine appends a newline after the message.
        /// </summary>
        class Capture : TraceListener
        {
            public string Text = "";
            public override void Write(string message) { Text += message; }
            public override void WriteLine(string message) { Text += message + "\n"; }
        }

        /// <summary>
        /// Builds an OCSP request for one certificate, named by the SHA-1 hashes of the issuer's
        /// name and key plus the serial. It adds the nonce as a non-critical extension, sends the
        /// DER bytes to OCSPService.GetResponse, and parses the reply bytes back into an OcspResp.
        /// </summary>
        static OcspResp Ask(X509Certificate ca, BigInteger serial, byte[] nonce)
        {
            var gen = new OcspReqGenerator();
            gen.AddRequest(new CertificateID(CertificateID.HashSha1, ca, serial));
            gen.SetRequestExtensions(new X509Extensions(new Hashtable { { OcspObjectIdentifiers.PkixOcspNonce, new X509Extension(false, new DerOctetString(nonce)) } }));
            return new OcspResp(OCSPService.GetResponse(gen.Generate().GetEncoded()));
        }

        [Fact]
        public void OcspResponder()
        {
            // A random eight-character domain, passed through GetCAName, gives this run its own CA
            // rows.
            string caName = CDTableHandles.GetCAName(Guid.NewGuid().ToString("N").Substring(0, 8) + ".org");
            var caKeys = TestPki.NewKeys();
            var ca = TestPki.Certificate("CN=" + caName, caKeys);
            var ocspKeys = TestPki.NewKeys();
            // The responder certificate gets the CA's name and keys as its issuer. Its key pair is
            // the one the response signature is later checked against.
            var ocspCert = TestPki.Certificate("CN=OCSP " + caName, ocspKeys, "CN=" + caName, caKeys);
            var id = new CertificateID(CertificateID.HashSha1, ca, BigInteger.One);
            // In an OCSP CertificateID the issuer name hash and key hash depend only on the CA,
            // not on the serial. Hashes taken with serial 1 are therefore the lookup keys for
            // every serial asked about below.
            string nameHash = OCSPService.ToHexString(id.GetIssuerNameHash()), keyHash = OCSPService.ToHexString(id.GetIssuerKeyHash());
            string pswd = P12Utils.CreatePassword();
            byte[] p12 = P12Utils.GenerateP12(ocspCert, ocspKeys, pswd, null);
            // Stores the responder's certificate, signature algorithm, both hashes, the P12 and
            // its password, with an expiry 30 days out.
            OCSPTableEntryAccess.CreateUpdateOCSPTableEntry(ocspCert.GetEncoded(), caName, "SHA256WITHRSA", nameHash, keyHash, pswd, p12, DateTime.UtcNow.AddDays(30));

            // Reads the raw row past the access layer. The stored password differs from the plain
            // one, yet ReadOCSPTableEntry returns the plain one, so writing transforms it and
            // reading reverses it. The entry can be found by CA name or by CA certificate, where
            // RowKey is the key hash, and its id is listed.
            var stored = CDTableHandles.GetTable(OCSPTableEntryAccess.OCSPTableName, caName).ExecuteQuery(new Microsoft.WindowsAzure.Storage.Table.TableQuery<OCSPTableEntry>()).First(e => e.PartitionKey == caName);
            Assert.NotEqual(pswd, stored.Password);
            Assert.Equal(pswd, OCSPTableEntryAccess.ReadOCSPTableEntry(caName).Password);
            Assert.Equal(keyHash, OCSPTableEntryAccess.ReadOCSPTableEntry(ca).RowKey);
            Assert.Contains(caName, OCSPTableEntryAccess.ReadOCSPTableEntryIDs());

            // The entry only reaches the in-memory responder after CheckAndUpdateCache. GetOCSP
            // then finds it by the name and key hashes.
            OCSPCache.CheckAndUpdateCache();
            Assert.Equal(caName, OCSPCache.oCSPCache.GetOCSP(null, nameHash, keyHash, false).CA_ID);

            // A revocation row for serial "2a", keyed by the serial in hex under the CA's
            // partition, with a fixed UTC revocation time. No row exists for serial 29.
            Storage.Put(CertificateRevocationTableEntryAccess.CertificateRevocationTableName, new CertificateRevocationTableEntry(caName, "2a")
            { MyRevocationReason = (int)MeldavelCAEnums.RevocationReason.keyCompromise, EffectiveRevocationDate = new DateTime(2026, 1, 2, 3, 4, 5, DateTimeKind.Utc), ExpiryDate = DateTime.UtcNow.AddDays(9) }, caName);

            byte[] nonce = { 1, 2, 3, 4 };
            // Serial 0x29 has no row, so the answer is Successful and the status is good
            // (BouncyCastle reports good as null). The response verifies against the responder's
            // public key and echoes the nonce.
            var good = Ask(ca, BigInteger.ValueOf(0x29), nonce);
            Assert.Equal(OcspRespStatus.Successful, good.Status);
            var basic = (BasicOcspResp)good.GetResponseObject();
            Assert.True(basic.Verify(ocspKeys.Public));
            Assert.Null(basic.Responses[0].GetCertStatus());
            Assert.Equal(nonce, basic.GetExtensionValue(OcspObjectIdentifiers.PkixOcspNonce).GetOctets());

            // 0x2a matches the "2a" row key, so the status is revoked. The time comes back as the
            // same clock time: DateTime equality ignores Kind. keyCompromise maps to
            // CrlReason.KeyCompromise.
            var revoked = (RevokedStatus)((BasicOcspResp)Ask(ca, BigInteger.ValueOf(0x2a), nonce).GetResponseObject()).Responses[0].GetCertStatus();
            Assert.Equal(new DateTime(2026, 1, 2, 3, 4, 5), revoked.RevocationTime);
            Assert.Equal(CrlReason.KeyCompromise, revoked.RevocationReason);

            // A CA with no stored responder entry gets MalformedRequest rather than a signed
            // answer.
            var stranger = TestPki.Certificate("CN=Stranger", TestPki.NewKeys());
            Assert.Equal(OcspRespStatus.MalformedRequest, Ask(stranger, BigInteger.One, nonce).Status);

            // The listener is removed in finally so later tests do not keep feeding it. Bytes the
            // responder cannot use as a request give MalformedRequest, and the failure is written
            // to Trace under "OCSP Exception".
            var capture = new Capture();
            Trace.Listeners.Add(capture);
            try
            {
                Assert.Equal(OcspRespStatus.MalformedRequest, new OcspResp(OCSPService.GetResponse(new byte[] { 0x30, 0x03, 0x02, 0x01, 0x01 })).Status);
            }
            finally { Trace.Listeners.Remove(capture); }
            Assert.Contains("OCSP Exception", capture.Text);
        }

        [Fact]
        public void ScepStores()
        {
            string caName = "scep ca " + Guid.NewGuid().ToString("N");
            // Requests a 60-character-range password; its length is not asserted here.
            string pswd = P12Utils.CreatePassword(60);
            SCEPTableEntryAccess.CreateUpdateSCEPTableEntry(new byte[] { 1 }, caName, "Router", pswd, new byte[] { 2 }, DateTime.UtcNow.AddDays(1));
            var raw = CDTableHandles.GetTable(SCEPTableEntryAccess.SCEPTableName, caName).ExecuteQuery(new Microsoft.WindowsAzure.Storage.Table.TableQuery<SCEPTableEntry>()).First(e => e.PartitionKey == caName);
            Assert.NotEqual(pswd, raw.Password);
            // The stored password is ManglePassword of the plain one with the profile name as key.
            // Reading with the same CA and profile returns the plain password and the P12 bytes.
            Assert.Equal(SCEPTableEntryAccess.ManglePassword(pswd, "Router", true), raw.Password);
            var read = SCEPTableEntryAccess.ReadSCEPTableEntry(caName, "Router");
            Assert.Equal(pswd, read.Password);
            Assert.Equal(new byte[] { 2 }, read.P12);
            // Entries are keyed by CA and profile, so another profile under the same CA gives
            // null.
            Assert.Null(SCEPTableEntryAccess.ReadSCEPTableEntry(caName, "Other"));
            // GetCharValue maps 'A' to 0 and throws on 'O'. ManglePassword throws on "abc", so any
            // character outside the accepted alphabet fails the whole call.
            Assert.Equal(0, SCEPTableEntryAccess.GetCharValue('A'));
            Assert.Throws<Exception>(() => SCEPTableEntryAccess.GetCharValue('O'));
            Assert.Throws<Exception>(() => SCEPTableEntryAccess.ManglePassword("abc", "Router", true));

            // Request entries are keyed by CA and transaction id. The access layer sets an expiry
            // in the future, and an unknown transaction gives null.
            SCEPRequestTableEntryAccess.CreateUpdateSCEPTableEntry(caName, "tx1", "PW", "guid-1", "CN=router");
            var req = SCEPRequestTableEntryAccess.ReadSCEPRequestTableEntry(caName, "tx1");
            Assert.Equal("PW", req.Password);
            Assert.Equal("guid-1", req.Guid);
            Assert.Equal("CN=router", req.Subject);
            Assert.True(req.ExpiryDate > DateTime.UtcNow);
            Assert.Null(SCEPRequestTableEntryAccess.ReadSCEPRequestTableEntry(caName, "tx2"));
        }

        [Fact]
        public void P12Tools()
        {
            var caKeys = TestPki.NewKeys();
            var ca = TestPki.Certificate("CN=P12 CA", caKeys);
            var keys = TestPki.NewKeys();
            var cert = TestPki.Certificate("CN=Pat", keys, "CN=P12 CA", caKeys, "pat@example.org");
            string pswd = P12Utils.CreatePassword();
            // The default password has 26 characters, while a request for 20 gives 4. Assert.All
            // passes only if GetCharValue accepts every character of the default one.
            Assert.Equal(26, pswd.Length);
            Assert.Equal(4, P12Utils.CreatePassword(20).Length);
            Assert.All(pswd, c => P12Utils.GetCharValue(c));

            // With a chain, the key alias is the certificate's e-mail address plus " Key", and the
            // chain holds the certificate and the CA, two entries.
            byte[] p12 = P12Utils.GenerateP12(cert, keys, pswd, new[] { ca });
            var store = new Pkcs12Store(new System.IO.MemoryStream(p12), pswd.ToCharArray());
            Assert.Contains("pat@example.org Key", store.Aliases.Cast<string>());
            Assert.Equal(2, store.GetCertificateChain("pat@example.org Key").Length);
            // Without an e-mail address the alias falls back to the subject DN plus " Key".
            // GenerateP12 also takes a bare AsymmetricKeyEntry in place of a key pair.
            var plain = TestPki.Certificate("CN=Plain", keys);
            var noSan = new Pkcs12Store(new System.IO.MemoryStream(P12Utils.GenerateP12(plain, new AsymmetricKeyEntry(keys.Private), pswd, null)), pswd.ToCharArray());
            Assert.Contains("CN=Plain Key", noSan.Aliases.Cast<string>());
            // A P12 built without a chain gives back the same public and private key.
            var back = P12Utils.GetKeysFromP12(P12Utils.GenerateP12(plain, keys, pswd, null), pswd);
            Assert.Equal(keys.Public, back.Public);
            Assert.Equal(keys.Private, back.Private);
            // with a CA chain the pair is the key's own certificate's, whatever the aliases' order
            for (int i = 0; i < 16; i++)
            {
                var k = TestPki.NewKeys();
                var c = TestPki.Certificate("CN=P" + i, k, "CN=P12 CA", caKeys, "p" + i + "@example.org");
                Assert.Equal(k.Public, P12Utils.GetKeysFromP12(P12Utils.GenerateP12(c, k, pswd, new[] { ca }), pswd).Public);
            }

            // The instance API takes the password first and the bytes second, the reverse of the
            // static GetKeysFromP12. It keeps the loaded store, so GetCert and GetKeys return its
            // entries and GenerateP12 re-exports the same key under a new password.
            var tools = new P12Utils();
            tools.GetKeysFromP12(pswd, p12);
            Assert.Equal(cert, tools.GetCert().Certificate);
            Assert.Equal(keys.Private, tools.GetKeys().Key);
            string other = P12Utils.CreatePassword();
            var again = new P12Utils();
            again.GetKeysFromP12(other, tools.GenerateP12(other));
            Assert.Equal(keys.Private, again.GetKeys().Key);

            // A store holding only a certificate entry and no key leaves TheStore null instead of
            // throwing.
            var certOnly = new Pkcs12StoreBuilder().Build();
            certOnly.SetCertificateEntry("ca", new X509CertificateEntry(ca));
            var ms = new System.IO.MemoryStream();
            certOnly.Save(ms, pswd.ToCharArray(), new Org.BouncyCastle.Security.SecureRandom());
            var empty = new P12Utils();
            empty.GetKeysFromP12(pswd, ms.ToArray());
            Assert.Null(empty.TheStore);

            // With the same key string, mangling with true and then with false gives the original
            // password. P12Utils.GetCharValue rejects '1'.
            string mangled = P12Utils.ManglePassword(pswd, "ABC123", true);
            Assert.NotEqual(pswd, mangled);
            Assert.Equal(pswd, P12Utils.ManglePassword(mangled, "ABC123", false));
            Assert.Throws<Exception>(() => P12Utils.GetCharValue('1'));
        }

        static ClaimsPrincipal User(params string[] typeValue)
        {
            var claims = Enumerable.Range(0, typeValue.Length / 2).Select(i => new Claim("http://Meldavel.com/" + typeValue[2 * i], typeValue[2 * i + 1]));
            return new ClaimsPrincipal(new ClaimsIdentity(claims, "test"));
        }

        [Fact]
        public void Authorisation()
        {
            // The default and null-principal constructors give the anonymous id and role. systemId
            // alone gives System permission, and any other single name gives None. The
            // four-argument form ignores its last argument and always takes AuthenticateUserRole.
            var anon = new AuthZClass();
            Assert.Equal(AuthZClass.anonId, anon.EndEntityID);
            Assert.Equal(AuthZClass.AnonUserRole, new AuthZClass((ClaimsPrincipal)null).CertificateProfilePermissions);
            Assert.Equal(Perm.System, new AuthZClass(AuthZClass.systemId).CAPermission);
            Assert.Equal(Perm.None, new AuthZClass("root").CAPermission);
            Assert.Equal(AuthZClass.AuthenticateUserRole, new AuthZClass("a@x.org", "a@x.org", Perm.ViewCA, "ignored").CertificateProfilePermissions);

            // The permission claim is parsed as integer flags. The profile-permission claim is
            // lowercased and has " authenticated" appended. Both ids are lowercased, and getSuffix
            // returns the part after '@'.
            var user = new AuthZClass(User("permissionclaims", ((int)(Perm.ManageCertificates | Perm.OnBehalf)).ToString(), "certProfilePermissionclaims", "Request_Staff",
                "endentityclaim", "Ann@X.org", "agentidclaim", "Agent@x.org"));
            Assert.Equal(Perm.ManageCertificates | Perm.OnBehalf, user.CAPermission);
            Assert.Equal("request_staff authenticated", user.CertificateProfilePermissions);
            Assert.Equal("ann@x.org", user.EndEntityID);
            Assert.Equal("agent@x.org", user.AgentID);
            Assert.Equal("x.org", user.getSuffix());
            // An agent in another domain than the end entity is dropped to null, and revocation is
            // then refused.
            var otherDomain = new AuthZClass(User("endentityclaim", "a@x.org", "agentidclaim", "agent@y.org"));
            Assert.Null(otherDomain.AgentID);
            Assert.False(otherDomain.IsAuthorised(true, Verb.RevokeCertificate, null));
            // an agent claim without an end-entity claim takes no agent and authorises nothing
            var noEntity = new AuthZClass(User("agentidclaim", "agent@x.org"));
            Assert.Null(noEntity.AgentID);
            Assert.False(noEntity.IsAuthorised(true, Verb.ContactDelete, null));
            // A name passed beside the principal replaces the end-entity claim and is lowercased
            // too.
            Assert.Equal("bob@x.org", new AuthZClass(User("endentityclaim", "a@x.org"), "bob@x.org").EndEntityID);
            // For a host name, getSuffix drops the first label: "host.x.org" gives "x.org".
            Assert.Equal("x.org", new AuthZClass("h", "host.x.org", Perm.None, null).getSuffix());

            // ManageCertificates allows Update on IssuedCertificates but not Delete, and gives no
            // CAConfig read. Deny blocks even Create. With every flag set, an API value of 5 is
            // still refused.
            Assert.True(user.IsAuthorised(MeldavelCAEnums.CAWebAPIs.IssuedCertificates, MeldavelCAEnums.WebAPIVerbs.Update));
            Assert.False(user.IsAuthorised(MeldavelCAEnums.CAWebAPIs.IssuedCertificates, MeldavelCAEnums.WebAPIVerbs.Delete));
            Assert.False(user.IsAuthorised(MeldavelCAEnums.CAWebAPIs.CAConfig, MeldavelCAEnums.WebAPIVerbs.Read));
            Assert.False(new AuthZClass("a", "a", Perm.Deny, null).IsAuthorised(MeldavelCAEnums.CAWebAPIs.IssuedCertificates, MeldavelCAEnums.WebAPIVerbs.Create));
            Assert.False(new AuthZClass("a", "a", (Perm)0xffff, null).IsAuthorised((MeldavelCAEnums.CAWebAPIs)5, MeldavelCAEnums.WebAPIVerbs.Read));

            // System may publish a CRL when the flag is false but may not create a CA when it is
            // true. AdminCA alone may not renew CA certificates.
            var system = new AuthZClass(AuthZClass.systemId);
            Assert.True(system.IsAuthorised(false, Verb.PublishCRL, null));
            Assert.False(system.IsAuthorised(true, Verb.CreateCA, null));
            Assert.False(new AuthZClass("a@x.org", "a@x.org", Perm.AdminCA, null).IsAuthorised(false, Verb.RenewCACerts, null));

            string profile = "Auth" + Guid.NewGuid().ToString("N").Substring(0, 8);
            // Creates a profile whose enrol group is "grp_" plus the mixed-case profile name.
            CertificateProfileTableEntryAccess.CreateModifyCertificateProfileTableEntry(null, profile, "", "", false, 1, 10, 1, 0, "", null, null, false, false, false, "grp_" + profile, null, false, false);
            // The role is given in lower case against the mixed-case stored group, and enrolment
            // is allowed. The same user without that role is refused.
            var self = new AuthZClass("ann@x.org", "ann@x.org", Perm.None, null) { CertificateProfilePermissions = "grp_" + profile.ToLower() };
            Assert.True(self.IsAuthorised(true, Verb.EndEEntityCertificateEnroll, profile));
            Assert.False(new AuthZClass("ann@x.org", "ann@x.org", Perm.None, null).IsAuthorised(true, Verb.EndEEntityCertificateEnroll, profile));
            // the group must be a whole role name, and an empty group is no one's
            var longer = new AuthZClass("ann@x.org", "ann@x.org", Perm.None, null) { CertificateProfilePermissions = "xgrp_" + profile.ToLower() };
            // A role that only ends with the group name does not match. A profile row written
            // straight to storage with an empty group admits no one.
            Assert.False(longer.IsAuthorised(true, Verb.EndEEntityCertificateEnroll, profile));
            Storage.Put(CertificateProfileTableEntryAccess.CertificateProfilesTableName, new CertificateProfileTableEntry("Global", profile + "e") { EnrollGroup = "" }, "Global");
            Assert.False(new AuthZClass(User("endentityclaim", "ann@x.org", "agentidclaim", "ann@x.org")).IsAuthorised(true, Verb.EndEEntityCertificateEnroll, profile + "e"));
            // "request_all" allows enrolment in any profile except "ocspsigning" when the flag is
            // true. With the flag false it allows "OCSPSigning".
            var all = new AuthZClass("ann@x.org", "ann@x.org", Perm.None, null) { CertificateProfilePermissions = "request_all" };
            Assert.True(all.IsAuthorised(true, Verb.EndEEntityCertificateEnroll, profile));
            Assert.False(all.IsAuthorised(true, Verb.EndEEntityCertificateEnroll, "ocspsigning"));
            Assert.True(all.IsAuthorised(false, Verb.EndEEntityCertificateEnroll, "OCSPSigning"));

            // Revoking for someone else needs both ManageCertificates and OnBehalf, and an agent
            // in the same domain. GetP12Response is allowed to the end entity itself but not to an
            // agent acting for it.
            Assert.True(user.IsAuthorised(true, Verb.RevokeCertificate, null));
            Assert.False(new AuthZClass("agent@x.org", "ann@x.org", Perm.ManageCertificates, null).IsAuthorised(true, Verb.RevokeCertificate, null));
            Assert.False(new AuthZClass("agent@y.org", "ann@x.org", Perm.ManageCertificates | Perm.OnBehalf, null).IsAuthorised(true, Verb.RevokeCertificate, null));
            Assert.True(self.IsAuthorised(true, Verb.GetP12Response, null));
            Assert.False(user.IsAuthorised(true, Verb.GetP12Response, null));
            Assert.True(self.IsAuthorised(true, Verb.ContactDelete, null));
            // GetP12 for someone else is allowed with RestoreKeys and OnBehalf. CAConfig needs
            // AdminCA, and a plain user may not approve requests.
            Assert.True(new AuthZClass("agent@x.org", "ann@x.org", Perm.RestoreKeys | Perm.OnBehalf, null).IsAuthorised(true, Verb.GetP12, null));
            Assert.False(self.IsAuthorised(true, Verb.CAConfig, null));
            Assert.True(new AuthZClass("ann@x.org", "ann@x.org", Perm.AdminCA, null).IsAuthorised(true, Verb.CAConfig, null));
            Assert.False(self.IsAuthorised(true, Verb.ApproveRequest, null));
        }

        [Fact]
        public void WorkerQueueMessages()
        {
            // The agent acts for ann with OnBehalf only, so the round trip below can check that
            // both the end entity and the permission survive.
            var authz = new AuthZClass("agent@x.org", "ann@x.org", Perm.OnBehalf, null);
            var verbs = new[] {
                new CDPKICAMessage(new VELVODEXPublishCRLMessage(authz, "ca", true, "i")).TheMessage,
                new CDPKICAMessage(new VELVODEXRenewCACertsMessage(authz, "ca", "i")).TheMessage,
                new CDPKICAMessage(new VELVODEXModifyCertificateProfileMessage(authz, "ca", "p", "d", "o", false, 1, 2, 3, 4, "e", "po", "ex", true, false, true, "en", "ap", false, true, "i")).TheMessage,
                new CDPKICAMessage(new VELVODEXCreateCAMessage(authz, "ca", MeldavelCAEnums.CATier.IssuingCA, true, "root", true, "i")).TheMessage,
                new CDPKICAMessage(new VELVODEXEndEEntityCertificateEnrollMessage(authz, false, "User", "p10", "c", "i", 2048)).TheMessage,
                new CDPKICAMessage(new VELVODEXRevokeCertificateMessage(authz, "ca", "1f", MeldavelCAEnums.RevocationReason.superseded, "i")).TheMessage,
                new CDPKICAMessage(new VELVODEXDeleteArchivedKeyMessage(authz, "ca", "1f", "i")).TheMessage,
                new CDPKICAMessage(new VELVODEXGetP12Message(authz, "ca", "1f", P12Format.Base64Cert, "i")).TheMessage,
                new CDPKICAMessage(new VELVODEXGetP12MessageResponse(authz, "g", "pw", null, null, "User", false, new byte[] { 1 }, null, "ok", 0)).TheMessage,
                new CDPKICAMessage(new VELVODEXContactEncryptionCertEnrollMessage(authz, "Bob@X.org", "i")).TheMessage,
                new CDPKICAMessage(new VELVODEXGenericMessageResponse(authz, "g", "m", 1)).TheMessage,
                new CDPKICAMessage(new VELVODEXContactDeleteMessage(authz, "Bob@X.org", "i")).TheMessage,
                new CDPKICAMessage(new CDPKICAConfigMessage(authz, "ca", MeldavelCAEnums.IDProviders.Google, true, true, "d", "i")).TheMessage,
                new CDPKICAMessage(Verb.ApproveRequest).TheMessage };
            // Both sequences are sorted and compared whole, so each verb must appear exactly once.
            // A verb added to the enum without a message here fails the test.
            Assert.Equal(Enum.GetValues(typeof(Verb)).Cast<Verb>().OrderBy(v => v), verbs.OrderBy(v => v));

            // Serialising to XML and back keeps the verb, the concrete message type, the
            // revocation reason, the message Guid and the AuthZ data.
            var revoke = new VELVODEXRevokeCertificateMessage(authz, "ca", "1f", MeldavelCAEnums.RevocationReason.superseded, "why");
            string xml = QMessagesWorkerClient.GetMessage(new CDPKICAMessage(revoke));
            var back = QMessagesWorkerClient.GetMessage(xml);
            Assert.Equal(Verb.RevokeCertificate, back.TheMessage);
            var data = Assert.IsType<VELVODEXRevokeCertificateMessage>(back.messageData);
            Assert.Equal(MeldavelCAEnums.RevocationReason.superseded, data.revocationReason);
            Assert.Equal(revoke.MyGuid, data.MyGuid);
            Assert.Equal("ann@x.org", data.MyAuthZ.EndEntityID);
            Assert.Equal(Perm.OnBehalf, data.MyAuthZ.CAPermission);
            // The contact e-mail comes back lowercased after the round trip.
            Assert.Equal("bob@x.org", ((VELVODEXContactDeleteMessage)QMessagesWorkerClient.GetMessage(QMessagesWorkerClient.GetMessage(new CDPKICAMessage(new VELVODEXContactDeleteMessage(authz, "Bob@X.org", "i")))).messageData).ContactEmail);

            // The queue is cleared first so that GetMessage reads the message just sent, not one
            // left by an earlier run.
            var settings = new QStorageSettings("WorkerQueue", true, true);
            Assert.True(settings.devStorage);
            settings.Q.Clear();
            new QMessagesWorkerClient(settings).SendQMessages(new CDPKICAMessage(new VELVODEXGetP12Message(authz, "ca", "2b", P12Format.DERCert, "i")));
            var received = QMessagesWorkerClient.GetMessage(settings.Q.GetMessage().AsString);
            Assert.Equal(Verb.GetP12, received.TheMessage);
            // The P12 format and the key length survive the trip through the queue. Text that is
            // not XML throws XmlException.
            Assert.Equal(P12Format.DERCert, ((VELVODEXGetP12Message)received.messageData).Format);
            new QMessagesWorkerClient(settings).SendQMessages(new CDPKICAMessage(new VELVODEXEndEEntityCertificateEnrollMessage(authz, false, "User", "p10", "c", "i", 3072)));
            Assert.Equal(3072, ((VELVODEXEndEEntityCertificateEnrollMessage)QMessagesWorkerClient.GetMessage(settings.Q.GetMessage().AsString).messageData).Keylength);
            Assert.Throws<System.Xml.XmlException>(() => QMessagesWorkerClient.GetMessage("not xml"));
        }

        [Fact]
        public void CacheHandlerAsOcspCacheUsesIt()
        {
            // A second Add under a used key keeps the first object. Get with the wrong type gives
            // null instead of throwing.
            var cache = new CacheHandler();
            string key = Guid.NewGuid().ToString();
            Assert.Null(cache.Get<OCSPService>(key));
            Assert.False(cache.Exists(key));
            var first = new OCSPService { CA_ID = "first" };
            cache.Add<OCSPService>(first, key);
            cache.Add<OCSPService>(new OCSPService { CA_ID = "second" }, key);
            Assert.Same(first, cache.Get<OCSPService>(key));
            Assert.Null(cache.Get<string>(key));
            Assert.True(cache.Exists(key));
            Assert.Contains(key, cache.GetAll());
            // Clear removes the key, after which any object can be stored under it. The last Clear
            // removes it again.
            cache.Clear(key);
            Assert.False(cache.Exists(key));
            cache.Add((object)"text", key);
            Assert.Equal("text", cache.Get<string>(key));
            cache.Clear(key);
        }
    }
}
