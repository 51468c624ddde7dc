/*
 * Calls the enrollment service over HTTP through its client proxies, using one SOAP 1.2 binding
 * and endpoint URIs from the app settings. Call wraps each proxy call in an OperationContextScope
 * that can add a Basic Authorization header. GetPolicies queries the policy endpoint, and Wstep
 * builds WS-Trust requests whose issue token is a CMC request in CMS SignedData from CmcRequest.
 * Issued certificates are checked against the CA certificate from the policy response, against
 * certificate files the service serves, and against an LDAP directory. The last test hosts an STS
 * object in-process and reads what it received.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Configuration;
using System.Linq;
using System.Net;
using System.ServiceModel;
using System.ServiceModel.Channels;
using System.Text;
using System.Xml;
using ExternalSharedCFClassLibrary;
using IxbeTec;
using Org.BouncyCastle.Asn1;
using Org.BouncyCastle.Cms;
using Org.BouncyCastle.Crypto;
using Org.BouncyCastle.X509;
using wsMeldavel.WSTEP;
using wsMeldavel.XCEP;
using Xunit;

namespace Security.Tests
{
    /// <summary>
    /// wsMeldavel as its clients call it, through its own proxies, against the service that
    /// run-tests.sh starts with its stand-ins.
    /// </summary>
    public class ServiceTests
    {
        /// <summary>
        /// One binding shared by every proxy and the raw channel: SOAP 1.2 with WS-Addressing 1.0
        /// headers, UTF-8 text encoding, and HTTP transport.
        /// </summary>
        static readonly Binding Soap = new CustomBinding(new TextMessageEncodingBindingElement(MessageVersion.Soap12WSAddressing10, Encoding.UTF8), new HttpTransportBindingElement());

        /// <summary>
        /// The scope makes OperationContext.Current refer to this client's channel, so a property
        /// set here is attached to the message the call sends; call is a delegate so that it runs
        /// inside the scope. A null user adds no header and the request carries no credentials.
        /// Otherwise the user name joined with the fixed password is Base64 encoded into a Basic
        /// header.
        /// </summary>
        static T Call<T, C>(ClientBase<C> client, string user, Func<T> call) where C : class
        {
            using (new OperationContextScope(client.InnerChannel))
            {
                if (user != null)
                {
                    var http = new HttpRequestMessageProperty();
                    http.Headers[HttpRequestHeader.Authorization] = "Basic " + Convert.ToBase64String(Encoding.UTF8.GetBytes(user + ":password"));
                    OperationContext.Current.OutgoingMessageProperties[HttpRequestMessageProperty.Name] = http;
                }
                return call();
            }
        }

        /// <summary>
        /// Out parameters cannot be used inside a lambda, so the results go through captured locals
        /// and are copied out after the call.
        /// </summary>
        static Response GetPolicies(string user, out CA[] cAs, out OID[] oIDs)
        {
            var client = new PolicyClient(Soap, new EndpointAddress(ConfigurationManager.AppSettings["XCEPURI"]));
            CA[] cas = null; OID[] oids = null;
            var resp = Call(client, user, () => client.GetPolicies(new Client(), null, out cas, out oids));
            cAs = cas;
            oIDs = oids;
            return resp;
        }

        /// <summary>
        /// The app setting is a format string that takes the shard ID of the domain's CA. The CA
        /// name and ".crt" are appended, and the whole URL is lowercased before download.
        /// </summary>
        static byte[] Served(string prefix, string domain)
        {
            string ca = CDTableHandles.GetCAName(domain);
            return new WebClient().DownloadData((string.Format(ConfigurationManager.AppSettings[prefix], CDTableHandles.GetShardID(ca)) + ca + ".crt").ToLower());
        }

        /// <summary>
        /// Single throws unless exactly one policy has the template as common name and exactly one
        /// OID has that policy's reference ID, so duplicates fail too. The OID must also be an
        /// enrolment object named after the template.
        /// </summary>
        static bool Enroll(Response r, OID[] oids, string template)
        {
            var policy = r.policies.Single(p => p.attributes.commonName == template);
            var oid = oids.Single(o => o.oIDReferenceID == policy.policyOIDReference);
            Assert.Equal(template, oid.defaultName);
            Assert.Equal((uint)wsMeldavel.CFOID.OidGroup.EnrolmentObject, oid.group);
            return policy.attributes.permission.enroll;
        }

        [Fact]
        public void XcepGetPoliciesForKnownUser()
        {
            CA[] cas; OID[] oids;
            var r = GetPolicies("EXAMPLE\\alice", out cas, out oids);
            Assert.Equal("{6F3A5C2E-1B7D-4E8A-9C0F-2D4B6A8E1F35}", r.policyID);
            Assert.Equal(new[] { "User", "Machine", "Encryption" }, r.policies.Select(p => p.attributes.commonName));
            Assert.True(Enroll(r, oids, "User"));
            Assert.False(Enroll(r, oids, "Machine"));
            Assert.True(Enroll(r, oids, "Encryption"));
            var user = r.policies[0].attributes;
            // The validity is 365 × 86400 = 31,536,000 seconds and the renewal period 42 × 86400 =
            // 3,628,800 seconds.
            Assert.Equal(365UL * 86400, user.certificateValidity.validityPeriodSeconds);
            Assert.Equal(42UL * 86400, user.certificateValidity.renewalPeriodSeconds);
            Assert.Equal(1u, r.policies[2].attributes.privateKeyFlags);
            // Extensions refer to OIDs by reference ID, which is resolved through the oids array.
            Assert.Equal("2.5.29.37", oids.Single(o => o.oIDReferenceID == user.extensions[0].oIDReference).value);
            Assert.Contains(oids, o => o.value == "1.3.6.1.5.5.7.3.4" && o.group == (uint)wsMeldavel.CFOID.OidGroup.EKU);

            var ca = Assert.Single(cas);
            // The CA certificate in the response must equal the bytes served under the AIA prefix
            // for the test domain.
            Assert.Equal(Served("AIAPrefix", "example.org"), ca.certificate);
            Assert.Equal(ConfigurationManager.AppSettings["WSTEPURI"], ca.uris[0].uri);
            // Policies refer to CAs by index into cas, so 0 is the single CA checked above.
            Assert.Equal(new[] { 0 }, r.policies[0].cAs);

            // a computer account enrols for the machine template under its DNS name
            var machine = GetPolicies("WS01$", out cas, out oids);
            Assert.True(Enroll(machine, oids, "Machine"));
            Assert.False(Enroll(machine, oids, "User"));
        }

        [Fact]
        public void XcepGetPoliciesWithoutPolicies()
        {
            CA[] cas; OID[] oids;
            foreach (string caller in new[] { null, "bob" })
            {
                // An anonymous caller and an account without policies both get an empty policy
                // list and no CA, yet still one OID and a policy ID.
                var fallback = GetPolicies(caller, out cas, out oids);
                Assert.Empty(fallback.policies);
                Assert.Empty(cas);
                Assert.Equal("TestOID", Assert.Single(oids).defaultName);
                Assert.NotNull(fallback.policyID);
            }
            foreach (string caller in new[] { "oscar", "svc-nomail" })
            {
                // These callers also get no policies, but an empty OID list and one CA entry
                // without a certificate.
                var unsigned = GetPolicies(caller, out cas, out oids);
                Assert.Empty(unsigned.policies);
                Assert.Empty(oids);
                Assert.Null(Assert.Single(cas).certificate);
            }
        }

        const string Trust = "http://docs.oasis-open.org/ws-sx/ws-trust/200512";

        /// <summary>
        /// Builds a RequestSecurityToken from raw elements: the token type, the request type and,
        /// only when a token is given, a BinarySecurityToken holding it. With a null token the
        /// third element is created but left out of Any. ket picks the key-exchange operation
        /// instead of enrollment.
        /// </summary>
        static SecurityTokenResponse2 Wstep(string user, bool ket, string requestType, string token = null)
        {
            var client = new WSSecurityRequestorClient(Soap, new EndpointAddress(ConfigurationManager.AppSettings["WSTEPURI"]));
            var doc = new XmlDocument();
            var any = new[] { doc.CreateElement("TokenType", Trust), doc.CreateElement("RequestType", Trust),
                doc.CreateElement("BinarySecurityToken", "http://docs.oasis-open.org/wss/2004/01/oasis-200401-wss-wssecurity-secext-1.0.xsd") };
            any[0].InnerText = "http://docs.oasis-open.org/wss/2004/01/oasis-200401-wss-x509-token-profile-1.0#X509v3";
            any[1].InnerText = requestType;
            any[2].InnerText = token ?? "";
            var rst = new RequestSecurityToken(new RequestSecurityTokenType { Any = token == null ? new[] { any[0], any[1] } : any });
            return Call(client, user, () => ket ? client.ket(rst) : client.wstep(rst));
        }

        static SecurityTokenResponse2 Ket(string user)
        {
            return Wstep(user, true, "http://schemas.microsoft.com/windows/pki/2009/01/enrollment/QueryKET");
        }

        /// <summary>
        /// A CMC request as Windows sends it: PKIData with the template name (none when null), in
        /// CMS SignedData.
        /// </summary>
        static byte[] CmcRequest(string subject, string template, AsymmetricCipherKeyPair keys)
        {
            // A null template drops the control entirely, while an empty string still sends the
            // attribute with an empty name, so the refusal tests cover both cases.
            var pair = new DerSequence(new DerBmpString("CertificateTemplate"), new DerBmpString(template ?? ""));
            var add = new CFCmcAddAttributes(new DerInteger(0), new[] { new DerInteger(1) }, new[] { new CFAttribute(new DerObjectIdentifier("1.3.6.1.4.1.311.13.2.1"), new Asn1Encodable[] { pair }) });
            var data = new DerSequence(template == null ? new DerSequence() : new DerSequence(new CFTaggedAttribute(new DerInteger(2), new[] { add })),
                new DerSequence(new DerTaggedObject(false, 0, new DerSequence(new DerInteger(1), TestPki.Request(subject, keys)))), new DerSequence(), new DerSequence());
            // The request is signed with the key pair it certifies, under a certificate from
            // TestPki. The PKIData bytes are encapsulated in the SignedData through the third
            // argument, so the service reads them from the message itself.
            var gen = new CmsSignedDataGenerator();
            gen.AddSigner(keys.Private, TestPki.Certificate(subject, keys), CmsSignedGenerator.DigestSha256);
            return gen.Generate("1.3.6.1.5.5.7.12.2", new CmsProcessableByteArray(data.GetEncoded()), true).GetEncoded();
        }

        static SecurityTokenResponse2 Issue(string user, string template, AsymmetricCipherKeyPair keys = null)
        {
            // The subject is "CN=" followed by the user name, so a null user gives just "CN=". A
            // fresh key pair is made unless the caller passes one to compare with the issued key.
            return Wstep(user, false, Trust + "/Issue", Convert.ToBase64String(CmcRequest("CN=" + user, template, keys ?? TestPki.NewKeys())));
        }

        static X509Certificate IssuedCert(SecurityTokenResponse2 r)
        {
            // Index 3 is RequestedSecurityToken in the element order checked in WstepEnrol; its
            // text is the Base64 certificate.
            var requested = r.RequestSecurityTokenResponseCollection.RequestSecurityTokenResponse[0].Any[3];
            return new X509CertificateParser().ReadCertificate(Convert.FromBase64String(requested.InnerText));
        }

        static string SubjectAltName(X509Certificate cert)
        {
            // Each alternative name comes as a list of type and value; Single requires exactly one
            // name, and element 1 is its value.
            return (string)((IList)cert.GetSubjectAlternativeNames().Cast<IList>().Single())[1];
        }

        static bool Published(string dn, X509Certificate cert)
        {
            var ldap = new Novell.Directory.Ldap.LdapConnection();
            ldap.Connect("127.0.0.1", 3890);
            // A null attribute means the entry holds no certificate and counts as not published;
            // otherwise any value equal to the certificate's DER encoding counts.
            var values = ldap.Read(dn, new[] { "userCertificate;binary" }).getAttribute("userCertificate;binary");
            return values != null && values.ByteValueArray.Any(v => ((byte[])(Array)v).SequenceEqual(cert.GetEncoded()));
        }

        [Fact]
        public void WstepEnrol()
        {
            CA[] cas; OID[] oids;
            // Only the CA certificate is taken from the policy response; every issued certificate
            // must verify against its public key.
            GetPolicies("alice", out cas, out oids);
            var ca = new X509CertificateParser().ReadCertificate(cas[0].certificate);
            var issued = new List<X509Certificate>();
            // A user and a computer account each enrol for a template they are allowed, and each
            // gets the expected alternative name.
            foreach (var (user, template, id) in new[] { ("alice", "Encryption", "alice@example.org"), ("WS01$", "Machine", "ws01.example.org") })
            {
                var keys = TestPki.NewKeys();
                var rstr = Issue(user, template, keys);
                var any = rstr.RequestSecurityTokenResponseCollection.RequestSecurityTokenResponse[0].Any;
                Assert.Equal(new[] { "TokenType", "DispositionMessage", "BinarySecurityToken", "RequestedSecurityToken", "RequestID" }, any.Select(e => e.LocalName));
                Assert.Equal("Issued", any[1].InnerText);
                var cert = IssuedCert(rstr);
                // Verify throws when the signature does not check against the CA key, which fails
                // the test.
                cert.Verify(ca.GetPublicKey());
                Assert.Equal(keys.Public, cert.GetPublicKey());
                Assert.Equal(id, SubjectAltName(cert));
                var cmc = new CmsSignedData(Convert.FromBase64String(any[2].InnerText));
                // The BinarySecurityToken carries a CMS SignedData whose content is a CMC
                // PKIResponse; status 0 is success.
                var response = new CFPKIResponse((Asn1Sequence)Asn1Object.FromByteArray((byte[])cmc.SignedContent.GetContent()));
                Assert.Equal(0, response.controlSequence[0].statusInfos[0].CMCStatus.Value.IntValue);
                Assert.Contains(cert, cmc.GetCertificates("Collection").GetMatches(null).Cast<X509Certificate>());
                Assert.True(Guid.TryParse(any[4].InnerText, out _));
                issued.Add(cert);
            }
            // Two issuances must get distinct serial numbers.
            Assert.NotEqual(issued[0].SerialNumber, issued[1].SerialNumber);
        }

        [Fact]
        public void WstepPublishesOnlyForPublishingProfiles()
        {
            const string alice = "cn=Alice Example,ou=Users,dc=example,dc=org";
            // For the same user, the Encryption certificate must appear in the directory entry and
            // the User certificate must not.
            Assert.True(Published(alice, IssuedCert(Issue("alice", "Encryption"))));
            Assert.False(Published(alice, IssuedCert(Issue("alice", "User"))));
        }

        [Fact]
        public void WstepUpnProfileEnrolsUnderUpn()
        {
            // User asks for a UPN: dave enrols as dave.smith@example.org, not as his mail
            Assert.Equal("dave.smith@example.org", SubjectAltName(IssuedCert(Issue("dave", "User"))));
            // With the Encryption template the same user is enrolled under his mail address
            // instead.
            Assert.Equal("dave@example.org", SubjectAltName(IssuedCert(Issue("dave", "Encryption"))));

            // erin's UPN domain other.org has no agent certificate
            Assert.Throws<FaultException>(() => Issue("erin", "User"));
        }

        [Fact]
        public void WstepRefusals()
        {
            // One valid request is reused: it is refused when sent as a renewal and accepted at
            // the end when sent as an issue.
            var keys = TestPki.NewKeys();
            var cmc = Convert.ToBase64String(CmcRequest("CN=Alice", "User", keys));
            // In order, the refusals are: renew request type, issue without token, no template
            // control, empty template name, a template without enrol permission, no credentials, a
            // caller without policies, and a token that is not Base64.
            Assert.Throws<FaultException>(() => Wstep("alice", false, Trust + "/Renew", cmc));
            Assert.Throws<FaultException>(() => Wstep("alice", false, Trust + "/Issue"));
            Assert.Throws<FaultException>(() => Issue("alice", null));
            Assert.Throws<FaultException>(() => Issue("alice", ""));
            Assert.Throws<FaultException>(() => Issue("alice", "Machine"));
            Assert.Throws<FaultException>(() => Issue(null, "User"));
            Assert.Throws<FaultException>(() => Issue("bob", "User"));
            Assert.Throws<FaultException>(() => Wstep("alice", false, Trust + "/Issue", "not base64!"));

            // the service still answers
            Assert.Equal(keys.Public, IssuedCert(Wstep("alice", false, Trust + "/Issue", cmc)).GetPublicKey());
        }

        [Fact]
        public void WstepKet()
        {
            // Any[0] is the token type and Any[1] holds KeyExchangeToken as a child element; the
            // indexer returns the first child with that local name and namespace.
            var resp = Ket("alice").RequestSecurityTokenResponseCollection.RequestSecurityTokenResponse[0];
            Assert.EndsWith("#X509v3", resp.Any[0].InnerText);
            var token = resp.Any[1]["KeyExchangeToken", "http://docs.oasis-open.org/ws-sx/ws-trust/200512"];
            // The decoded key-exchange token must equal the certificate served under the KEK
            // prefix.
            Assert.Equal(Served("KEKPrefix", "example.org"), Convert.FromBase64String(token.InnerText));

            // no key-exchange certificate for the caller's domain: the operation's error path
            Assert.Throws<FaultException>(() => Ket("oscar"));
        }

        [Fact]
        public void WstepOtherOperations()
        {
            var client = new WSSecurityRequestorClient(Soap, new EndpointAddress(ConfigurationManager.AppSettings["WSTEPURI"]));
            // Both response operations receive an empty element list and only have to return
            // without a fault.
            var response = new RequestSecurityTokenResponseType { Any = new XmlElement[0] };
            client.SecurityTokenResponse(new SecurityTokenResponse(response));
            client.SecurityTokenResponse2(new SecurityTokenResponse2(new RequestSecurityTokenResponseCollectionType { RequestSecurityTokenResponse = new[] { response } }));

            // Challenge and Challenge2 answer with an empty body, which Mono's proxy can't read: sent as plain messages
            var factory = Soap.BuildChannelFactory<IRequestChannel>(new BindingParameterCollection());
            factory.Open();
            foreach (string challenge in new[] { "Challenge", "Challenge2" })
            {
                var channel = factory.CreateChannel(new EndpointAddress(ConfigurationManager.AppSettings["WSTEPURI"]));
                channel.Open();
                // The action is built from the operation name, and the reply action must be the
                // matching Response action.
                var request = Message.CreateMessage(MessageVersion.Soap12WSAddressing10, Trust + "/WSSecurityRequestor/" + challenge + "Request",
                    XmlReader.Create(new System.IO.StringReader("<RequestSecurityTokenResponse xmlns='" + Trust + "'/>")));
                // Without a proxy, the message ID and To header that a proxy would add are set
                // here by hand.
                request.Headers.MessageId = new UniqueId();
                request.Headers.To = channel.RemoteAddress.Uri;
                var reply = channel.Request(request);
                Assert.Equal(Trust + "/WSSecurityRequestor/" + challenge + "Response", reply.Headers.Action);
                Assert.False(reply.IsFault);
                Assert.True(reply.IsEmpty);
                channel.Close();
            }
            // A KET call afterwards checks that the service still answers.
            Assert.EndsWith("#X509v3", Ket("alice").RequestSecurityTokenResponseCollection.RequestSecurityTokenResponse[0].Any[0].InnerText);
        }

        [Fact]
        public void SecurityTokenRequestsReachTheSts()
        {
            // The STS object is hosted in-process at the STSURI address and collects the requests
            // it receives in Received. The finally block closes the host even when an assertion
            // fails.
            var sts = new STS.SecurityTokenRequestStandIn();
            var host = new ServiceHost(sts);
            host.AddServiceEndpoint(typeof(SecurityTokenRequestService), Soap, ConfigurationManager.AppSettings["STSURI"]);
            host.Open();
            try
            {
                var client = new SecurityTokenRequestServiceClient(Soap, new EndpointAddress(ConfigurationManager.AppSettings["STSURI"]));
                var doc = new XmlDocument();
                // A request with a context and an Issue request type; the collection call sends it
                // again together with a second request that has only a context.
                var rst = new RequestSecurityTokenType { Context = "urn:first", Any = new[] { doc.CreateElement("RequestType", Trust) } };
                rst.Any[0].InnerText = Trust + "/Issue";
                client.RequestSecurityToken(new RequestSecurityToken(rst));
                client.RequestSecurityTokenCollection(new RequestSecurityTokenCollection(new RequestSecurityTokenCollectionType
                {
                    RequestSecurityToken = new[] { rst, new RequestSecurityTokenType { Context = "urn:second" } }
                }));

                object one, collection;
                // Each TryTake waits up to 10000 ms. The casts below require the first item to
                // come from the single request and the second from the collection, in call order.
                Assert.True(sts.Received.TryTake(out one, 10000));
                Assert.True(sts.Received.TryTake(out collection, 10000));
                var received = ((RequestSecurityToken)one).RequestSecurityToken1;
                Assert.Equal("urn:first", received.Context);
                Assert.Equal(Trust + "/Issue", received.Any[0].InnerText);
                Assert.Equal(new[] { "urn:first", "urn:second" }, ((RequestSecurityTokenCollection)collection).RequestSecurityTokenCollection1.RequestSecurityToken.Select(r => r.Context));
            }
            finally
            {
                host.Close();
            }
        }
    }
}
