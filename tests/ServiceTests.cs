using System;
using System.Configuration;
using System.Linq;
using System.Net;
using System.ServiceModel;
using System.ServiceModel.Channels;
using System.Text;
using System.Xml;
using IxbeTec;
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
        static readonly Binding Soap = new CustomBinding(new TextMessageEncodingBindingElement(MessageVersion.Soap12WSAddressing10, Encoding.UTF8), new HttpTransportBindingElement());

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

        static Response GetPolicies(string user, out CA[] cAs, out OID[] oIDs)
        {
            var client = new PolicyClient(Soap, new EndpointAddress(ConfigurationManager.AppSettings["XCEPURI"]));
            var resp = Call(client, user, () => ((IwsMeldavelXCEP)client).GetPolicies(new GetPoliciesRequest(new Client(), null)));
            cAs = resp.cAs;
            oIDs = resp.oIDs;
            return resp.response;
        }

        static byte[] Served(string prefix, string domain)
        {
            string ca = CDTableHandles.GetCAName(domain);
            return new WebClient().DownloadData((string.Format(ConfigurationManager.AppSettings[prefix], CDTableHandles.GetShardID(ca)) + ca + ".crt").ToLower());
        }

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
            Assert.Equal(365UL * 86400, user.certificateValidity.validityPeriodSeconds);
            Assert.Equal(42UL * 86400, user.certificateValidity.renewalPeriodSeconds);
            Assert.Equal(1u, r.policies[2].attributes.privateKeyFlags);
            Assert.Equal("2.5.29.37", oids.Single(o => o.oIDReferenceID == user.extensions[0].oIDReference).value);
            Assert.Contains(oids, o => o.value == "1.3.6.1.5.5.7.3.4" && o.group == (uint)wsMeldavel.CFOID.OidGroup.EKU);

            var ca = Assert.Single(cas);
            Assert.Equal(Served("AIAPrefix", "example.org"), ca.certificate);
            Assert.Equal(ConfigurationManager.AppSettings["WSTEPURI"], ca.uris[0].uri);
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
                var fallback = GetPolicies(caller, out cas, out oids);
                Assert.Empty(fallback.policies);
                Assert.Empty(cas);
                Assert.Equal("TestOID", Assert.Single(oids).defaultName);
                Assert.NotNull(fallback.policyID);
            }
            foreach (string caller in new[] { "oscar", "svc-nomail" })
            {
                var unsigned = GetPolicies(caller, out cas, out oids);
                Assert.Empty(unsigned.policies);
                Assert.Empty(oids);
                Assert.Null(Assert.Single(cas).certificate);
            }
        }

        static SecurityTokenResponse2 Ket(string user)
        {
            var client = new WSSecurityRequestorClient(Soap, new EndpointAddress(ConfigurationManager.AppSettings["WSTEPURI"]));
            var doc = new XmlDocument();
            var tokenType = doc.CreateElement("TokenType", "http://docs.oasis-open.org/ws-sx/ws-trust/200512");
            tokenType.InnerText = "http://schemas.microsoft.com/windows/pki/2009/01/enrollment#KET";
            var requestType = doc.CreateElement("RequestType", "http://docs.oasis-open.org/ws-sx/ws-trust/200512");
            requestType.InnerText = "http://schemas.microsoft.com/windows/pki/2009/01/enrollment/QueryKET";
            var rst = new RequestSecurityToken(new RequestSecurityTokenType { Any = new[] { tokenType, requestType } });
            return Call(client, user, () => client.ket(rst));
        }

        [Fact]
        public void WstepKet()
        {
            var resp = Ket("alice").RequestSecurityTokenResponseCollection.RequestSecurityTokenResponse[0];
            Assert.EndsWith("#X509v3", resp.Any[0].InnerText);
            var token = resp.Any[1]["KeyExchangeToken", "http://docs.oasis-open.org/ws-sx/ws-trust/200512"];
            Assert.Equal(Served("KEKPrefix", "example.org"), Convert.FromBase64String(token.InnerText));

            // no key-exchange certificate for the caller's domain: the operation's error path
            Assert.Throws<FaultException>(() => Ket("oscar"));
        }
    }
}
