// Stand-in for the CA back end's web API (another program of this product, not in this
// repository): answers the calls wsMeldavel's WSUtilClass makes, on 127.0.0.1, with real
// certificates made with BouncyCastle. At start it makes each domain's CA, key-exchange
// certificate and service agent PFX; its profiles, OIDs and user permissions come from data/.
using System;
using System.Collections.Generic;
using System.Configuration;
using System.IO;
using System.Linq;
using System.Net;
using System.Runtime.Serialization;
using System.Runtime.Serialization.Json;
using System.Security.Claims;
using System.Text;
using ExternalSharedCFClassLibrary;
using IxbeTec;
using Org.BouncyCastle.Asn1;
using Org.BouncyCastle.Asn1.X509;
using Org.BouncyCastle.Cms;
using Org.BouncyCastle.Crypto;
using Org.BouncyCastle.Crypto.Generators;
using Org.BouncyCastle.Crypto.Operators;
using Org.BouncyCastle.Math;
using Org.BouncyCastle.Security;
using Org.BouncyCastle.X509;
using Org.BouncyCastle.X509.Store;
using CertificateProfileTableEntry = wsMeldavel.CertificateProfileTableEntry;
using CFOID = wsMeldavel.CFOID;

namespace CAWebAPI
{
    [DataContract]
    class UserPermission
    {
        [DataMember] public string Id;
        [DataMember] public int CAPermission;
        [DataMember] public string CertificateProfilePermissions;
    }

    [DataContract]
    class BackEndData
    {
        [DataMember] public string[] Domains;
        [DataMember] public UserPermission[] Users;
    }

    class DomainCA
    {
        public string Name;
        public AsymmetricCipherKeyPair Keys;
        public X509Certificate Cert;
    }

    class Program
    {
        static readonly SecureRandom Random = new SecureRandom();
        static readonly Dictionary<string, DomainCA> CAs = new Dictionary<string, DomainCA>();
        static readonly Dictionary<string, byte[]> Files = new Dictionary<string, byte[]>();
        static readonly Dictionary<string, AuthZClass> Sessions = new Dictionary<string, AuthZClass>();
        static readonly Dictionary<string, wsMeldavel.CFCertificateEnroll> Enrolments = new Dictionary<string, wsMeldavel.CFCertificateEnroll>();
        static BackEndData Data;
        static CertificateProfileTableEntry[] Profiles;
        static CFOID[] Oids;

        static string Setting(string name) { return ConfigurationManager.AppSettings[name]; }

        static T Load<T>(string dir, string file)
        {
            using (var s = File.OpenRead(Path.Combine(dir, file)))
                return (T)new DataContractJsonSerializer(typeof(T)).ReadObject(s);
        }

        static AsymmetricCipherKeyPair NewKeys()
        {
            var gen = new RsaKeyPairGenerator();
            gen.Init(new KeyGenerationParameters(Random, 2048));
            return gen.GenerateKeyPair();
        }

        static string FilePath(string prefix, string caName)
        {
            // The path part of the prefix with the shard, then the CA name lower-cased.
            string url = string.Format(prefix, CDTableHandles.GetShardID(caName)) + caName + ".crt";
            return Uri.UnescapeDataString(new Uri(url.ToLower()).AbsolutePath);
        }

        static void MakeDomain(string domain)
        {
            var ca = new DomainCA { Name = CDTableHandles.GetCAName(domain), Keys = NewKeys() };
            ca.Cert = Sign(ca, new X509Name("CN=" + ca.Name), ca.Keys.Public, 5 * 365,
                X509Extensions.BasicConstraints, new BasicConstraints(true));
            CAs[domain] = ca;
            Files[FilePath(Setting("AIAPrefix"), ca.Name)] = ca.Cert.GetEncoded();

            var kek = Sign(ca, new X509Name("CN=" + ca.Name + " Key Exchange"), NewKeys().Public, 365,
                X509Extensions.KeyUsage, new KeyUsage(KeyUsage.KeyEncipherment));
            Files[FilePath(Setting("KEKPrefix"), ca.Name)] = kek.GetEncoded();

            string agentId = Setting("AgentName") + "@" + domain;
            var agentKeys = NewKeys();
            var agent = Sign(ca, new X509Name("CN=" + agentId), agentKeys.Public, 365,
                X509Extensions.ExtendedKeyUsage, new ExtendedKeyUsage(KeyPurposeID.IdKPClientAuth));
            Directory.CreateDirectory(Setting("AgentCertFolder"));
            File.WriteAllBytes(Path.Combine(Setting("AgentCertFolder"), agentId + ".pfx"),
                P12Utils.GenerateP12(agent, agentKeys, Setting("AgentCertPassword"), new[] { ca.Cert }));
        }

        /// <summary>
        /// A certificate signed by the CA, or self-signed while the CA has no certificate yet;
        /// extensions come as pairs of OID and value.
        /// </summary>
        static X509Certificate Sign(DomainCA ca, X509Name subject, AsymmetricKeyParameter key, int days, params object[] extensions)
        {
            var gen = new X509V3CertificateGenerator();
            gen.SetSerialNumber(new BigInteger(64, Random).Add(BigInteger.One));
            gen.SetIssuerDN(ca.Cert == null ? subject : ca.Cert.SubjectDN);
            gen.SetSubjectDN(subject);
            gen.SetNotBefore(DateTime.UtcNow.AddMinutes(-10));
            gen.SetNotAfter(DateTime.UtcNow.AddDays(days));
            gen.SetPublicKey(key);
            for (int i = 0; i < extensions.Length; i += 2)
                gen.AddExtension((DerObjectIdentifier)extensions[i], false, (Asn1Encodable)extensions[i + 1]);
            return gen.Generate(new Asn1SignatureFactory("SHA256WITHRSA", ca.Keys.Private));
        }

        static void Reply(HttpListenerResponse resp, int status, byte[] body, string type)
        {
            resp.StatusCode = status;
            resp.ContentType = type;
            resp.ContentLength64 = body.Length;
            resp.OutputStream.Write(body, 0, body.Length);
            resp.Close();
        }

        static void Json(HttpListenerResponse resp, object o)
        {
            var ms = new MemoryStream();
            new DataContractJsonSerializer(o.GetType()).WriteObject(ms, o);
            Reply(resp, 200, ms.ToArray(), "application/json");
        }

        static string BodyString(HttpListenerRequest req)
        {
            using (var r = new StreamReader(req.InputStream))
                return (string)new DataContractJsonSerializer(typeof(string)).ReadObject(new MemoryStream(Encoding.UTF8.GetBytes(r.ReadToEnd())));
        }

        static AuthZClass Login(HttpListenerRequest req, HttpListenerResponse resp)
        {
            string agentId = req.QueryString["AgentId"], targetId = req.QueryString["TargetId"];
            string domain = CDTableHandles.GetIDNames(agentId)[1];
            DomainCA ca;
            if (!CAs.TryGetValue(domain, out ca) || CDTableHandles.GetIDNames(targetId)[1] != domain)
                return null;
            var cert = new X509CertificateParser().ReadCertificate(Convert.FromBase64String(BodyString(req)));
            try
            {
                cert.Verify(ca.Keys.Public);
                cert.CheckValidity();
            }
            catch (Exception)
            {
                return null;
            }
            if (cert.SubjectDN.GetValueList(X509Name.CN).Cast<string>().FirstOrDefault() != agentId)
                return null;
            var user = Data.Users.FirstOrDefault(u => string.Compare(u.Id, targetId, true) == 0) ?? new UserPermission { CertificateProfilePermissions = "" };
            var claims = new ClaimsIdentity(new[] {
                new Claim("http://Meldavel.com/permissionclaims", user.CAPermission.ToString()),
                new Claim("http://Meldavel.com/certProfilePermissionclaims", user.CertificateProfilePermissions),
                new Claim("http://Meldavel.com/endentityclaim", targetId),
                new Claim("http://Meldavel.com/agentidclaim", agentId) }, "agent certificate");
            var authz = new AuthZClass(new ClaimsPrincipal(claims));
            string session = Guid.NewGuid().ToString();
            Sessions[session] = authz;
            resp.AppendHeader("Set-Cookie", "session=" + session + "; Path=/");
            return authz;
        }

        static AuthZClass Session(HttpListenerRequest req)
        {
            var c = req.Cookies["session"];
            AuthZClass a;
            return c != null && Sessions.TryGetValue(c.Value, out a) ? a : null;
        }

        static byte[] CmcResponse(DomainCA ca, X509Certificate issued, DerInteger bodyPartID)
        {
            var status = new CF_CMCStatusInfo(new DerInteger((int)CF_CMCStatusInfo.CFCMCStatus.success), new[] { bodyPartID }, null, null, null);
            var pkiResponse = new CFPKIResponse(new[] { new CFTaggedAttribute(new DerInteger(1), new[] { status }) }, new CFTaggedContentInfo[0], new CFOtherMsg[0]);
            var gen = new CmsSignedDataGenerator();
            gen.AddSigner(ca.Keys.Private, ca.Cert, CmsSignedGenerator.DigestSha256);
            gen.AddCertificates(X509StoreFactory.Create("Certificate/Collection", new X509CollectionStoreParameters(new[] { issued, ca.Cert })));
            return gen.Generate("1.3.6.1.5.5.7.12.3", new CmsProcessableByteArray(pkiResponse.GetEncoded()), true).GetEncoded();
        }

        static void Enrol(HttpListenerRequest req, HttpListenerResponse resp, AuthZClass authz)
        {
            string profileName = req.QueryString["CertProfile"], target = req.QueryString["TargetId"];
            var profile = Profiles.FirstOrDefault(p => p.RowKey == profileName);
            if (profile == null || target != authz.EndEntityID || !authz.HoldsEnrollGroup(profile.EnrollGroup))
            {
                Reply(resp, 403, new byte[0], "text/plain");
                return;
            }
            var signedData = new CmsSignedData(Convert.FromBase64String(BodyString(req)));
            var pkiData = new CFPKIData((Asn1Sequence)Asn1Object.FromByteArray((byte[])signedData.SignedContent.GetContent()));
            var tcr = pkiData.Requests[0].taggedCertificationRequest;
            if (!tcr.CertReq.Verify())
            {
                Reply(resp, 400, new byte[0], "text/plain");
                return;
            }
            var ca = CAs[CDTableHandles.GetIDNames(target)[1]];
            var san = new GeneralNames(new GeneralName(target.Contains("@") ? GeneralName.Rfc822Name : GeneralName.DnsName, target));
            var ekus = (profile.EKUOIDs ?? "").Split(new[] { ',', ';', ' ' }, StringSplitOptions.RemoveEmptyEntries)
                .Select(o => new DerObjectIdentifier(o)).ToList();
            var extensions = new List<object> { X509Extensions.SubjectAlternativeName, san };
            if (ekus.Count > 0)
                extensions.AddRange(new object[] { X509Extensions.ExtendedKeyUsage, new ExtendedKeyUsage(ekus) });
            var issued = Sign(ca, tcr.CertReq.GetCertificationRequestInfo().Subject, tcr.CertReq.GetPublicKey(), profile.CertificateLifeDays, extensions.ToArray());
            string guid = Guid.NewGuid().ToString();
            var result = new wsMeldavel.CFCertificateEnroll(guid, null, null, profileName, false, null, null,
                Convert.ToBase64String(issued.GetEncoded()), Convert.ToBase64String(CmcResponse(ca, issued, (DerInteger)((Asn1Sequence)tcr.ToAsn1Object())[0])), "Issued", 0);
            result.MyAuthZ = authz;
            result.startTime = DateTime.UtcNow.ToString("o");
            Enrolments[guid] = result;
            Json(resp, guid);
        }

        static void Handle(HttpListenerContext ctx)
        {
            var req = ctx.Request;
            var resp = ctx.Response;
            string path = Uri.UnescapeDataString(req.Url.AbsolutePath).ToLower();
            byte[] file;
            if (req.HttpMethod == "GET" && Files.TryGetValue(path, out file))
            {
                Reply(resp, 200, file, "application/pkix-cert");
                return;
            }
            if (path == "/api/login" && req.HttpMethod == "POST")
            {
                var authz = Login(req, resp);
                if (authz == null)
                    Reply(resp, 401, new byte[0], "text/plain");
                else
                    Json(resp, authz);
                return;
            }
            var session = Session(req);
            if (session == null && path.StartsWith("/api/"))
            {
                Reply(resp, 401, new byte[0], "text/plain");
                return;
            }
            wsMeldavel.CFCertificateEnroll enrolment;
            if (path == "/api/profiles")
                Json(resp, Profiles);
            else if (path == "/api/oids")
                Json(resp, Oids);
            else if (path == "/api/enroll" && req.HttpMethod == "POST")
                Enrol(req, resp, session);
            else if (path == "/api/enroll" && req.QueryString["guid"] != null && Enrolments.TryGetValue(req.QueryString["guid"], out enrolment))
                Json(resp, enrolment);
            else
                Reply(resp, 404, new byte[0], "text/plain");
        }

        static void Main(string[] args)
        {
            string dataDir = args.Length > 0 ? args[0] : "stubs/CAWebAPI/data";
            Data = Load<BackEndData>(dataDir, "backend.json");
            Profiles = Load<CertificateProfileTableEntry[]>(dataDir, "profiles.json");
            Oids = Load<CFOID[]>(dataDir, "oids.json");
            foreach (string domain in Data.Domains)
                MakeDomain(domain);

            var listener = new HttpListener();
            var login = new Uri(Setting("LoginURL"));
            listener.Prefixes.Add(login.Scheme + "://" + login.Authority + "/");
            listener.Start();
            Console.WriteLine("listening on " + login.Authority);
            while (true)
            {
                var ctx = listener.GetContext();
                try
                {
                    Handle(ctx);
                }
                catch (Exception e)
                {
                    Console.WriteLine(e);
                    try { Reply(ctx.Response, 500, Encoding.UTF8.GetBytes(e.Message), "text/plain"); } catch (Exception) { }
                }
            }
        }
    }
}
