/*
 * Gives both services what they share with the CA back end. Initialise resolves the authenticated
 * Windows caller through LDAP into five id slots, with the domain, agent id and agent PFX
 * certificate of each slot. CertAuthN then signs in with one slot's agent certificate, and the
 * session cookie it receives goes along with every later RESTCall of the same instance.
 * GetPoliciesAndOids fills the static profile and OID caches, which every instance shares.
 * BuildResponseOIDs and BuildEnrollmentPoliciesFromProfiles turn those caches into the XCEP
 * response, with a policy pointing at its OID by the OID's array index. One LDAP connection is
 * shared by all instances, and the settings are read from appSettings once, when the class is
 * first used.
 */
using System;
using System.Collections.Generic;
using System.Configuration;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Runtime.Serialization.Json;
using System.Security.Cryptography.X509Certificates;
using System.Text;
using System.Threading;
using ExternalSharedCFClassLibrary;
using IxbeTec;
using Novell.Directory.Ldap;
using Org.BouncyCastle.Asn1;
using Org.BouncyCastle.Asn1.X509;
using Org.BouncyCastle.Cms;
using wsMeldavel.XCEP;

namespace wsMeldavel {
    /// <summary>
    /// What both services share: the caller's directory entry and agent certificates, the session
    /// with the CA back end, the policies cache and the builders of the XCEP response.
    /// </summary>
    public class WSUtilClass {

        /// <summary>
        /// A key missing from appSettings leaves its field null, and these fields are never read
        /// again after the static initialiser.
        /// </summary>
        public static string CertEnrollURL = Setting("CertEnrollURL");
        public static string KEKPrefix = Setting("KEKPrefix");
        public static string AIAPrefix = Setting("AIAPrefix");
        public static string WSTEPURI = Setting("WSTEPURI");
        public static string PolicyFriendlyName = Setting("PolicyFriendlyName");
        public static string PolicyGUID = Setting("PolicyGUID");
        /// <summary>
        /// A missing LogLevel falls back to 1; a value that is not an integer makes Convert.ToInt32
        /// throw inside the static initialiser, so the first use of the class fails with a
        /// TypeInitializationException.
        /// </summary>
        public static LogWriter logger = new LogWriter(Convert.ToInt32(Setting("LogLevel") ?? "1"));

        /// <summary>
        /// Shared by every instance and replaced whole by GetPoliciesAndOids; they start empty so
        /// that readers before the first load see no entries rather than null.
        /// </summary>
        public static CertificateProfileTableEntry[] CachedRespPolicies = new CertificateProfileTableEntry[0];
        public static CFOID[] CachedAllOids = new CFOID[0];
        /// <summary>
        /// MinValue keeps CachedRespPoliciesValid false until a GetPoliciesAndOids has completed
        /// both of its reads.
        /// </summary>
        private static DateTime cacheExpiry = DateTime.MinValue;

        /// <summary>
        /// True until the cache is 8 hours old, the nextUpdateHours the policy response gives.
        /// </summary>
        public static bool CachedRespPoliciesValid {
            get { return DateTime.UtcNow < cacheExpiry; }
        }

        /// <summary>
        /// Slots of clientIDs, clientDomains, agentIds, AgentCerts and authzs.
        /// </summary>
        public enum ClientIdType {
            /// <summary>
            /// The values are array indexes, so each of the five per-slot arrays below has length 5
            /// in this order, and a new member needs every array lengthened.
            /// </summary>
            Account = 0,
            Mail = 1,
            UPN = 2,
            DNSName = 3,
            DefaultID = 4
        }

        /// <summary>
        /// Initialise fills clientIDs and, for slots 1 to 4 only, the matching domain, agent id and
        /// certificate; slot 0, the bare account, gets only its id there.
        /// </summary>
        public string[] clientIDs = new string[5];
        public string[] clientDomains = new string[5];
        public string[] agentIds = new string[5];
        public X509Certificate2[] AgentCerts = new X509Certificate2[5];
        public AuthZClass[] authzs = new AuthZClass[5];
        public string[] CANames = { MeldavelCAEnums.RSA_SuffixCA, MeldavelCAEnums.ECC_SuffixCA, null, null, null };

        /// <summary>
        /// HttpWebRequest stores the back end's Set-Cookie answers here and sends them on later
        /// requests, which is how the login made by CertAuthN carries over to the RESTCalls after
        /// it.
        /// </summary>
        private CookieContainer cookies = new CookieContainer();

        private static string Setting(string name) {
            return ConfigurationManager.AppSettings[name];
        }

        public static int GetShardID(string shardStr) {
            return CDTableHandles.GetShardID(shardStr);
        }

        /// <summary>
        /// Shared by all instances and threads; directoryLock guards only its creation in
        /// OpenDirectory, not the searches and modifies made on it.
        /// </summary>
        private static LdapConnection directory;
        private static readonly object directoryLock = new object();

        /// <summary>
        /// One directory connection, kept open: the LDAP client's reader thread fails the process
        /// when a connection is closed under it. A failed call drops it and the next call opens
        /// another.
        /// </summary>
        private static LdapConnection OpenDirectory() {
            lock (directoryLock) {
                // Reconnects when no connection was ever opened, when Initialise dropped it after
                // an LdapException, or when the client reports the link lost; the bind uses LDAP
                // version 3 with LDAPUser and LDAPPassword.
                if (directory == null || !directory.Connected) {
                    LdapConnection conn = new LdapConnection();
                    conn.Connect(Setting("LDAPHost"), Convert.ToInt32(Setting("LDAPPort")));
                    conn.Bind(3, Setting("LDAPUser"), Setting("LDAPPassword"));
                    // Assigned only after Bind succeeds, so a failed connect or bind leaves no
                    // half-opened connection cached, and the exception goes to the caller.
                    directory = conn;
                }
                return directory;
            }
        }

        private static string Filter(string account) {
            StringBuilder sb = new StringBuilder();
            foreach (char c in account) {
                // Writes each character that RFC 4515 reserves in filter values as a backslash and
                // two lower-case hex digits, so an account name cannot change the filter's
                // structure: a*b( becomes a\2ab\28.
                if (c == '\\' || c == '*' || c == '(' || c == ')' || c == '\0')
                    sb.Append('\\').Append(((int) c).ToString("x2"));
                else
                    sb.Append(c);
            }
            return "(sAMAccountName=" + sb + ")";
        }

        private static LdapEntry FindAccount(LdapConnection conn, string account) {
            // Searches the whole subtree under LDAPBaseDN and asks only for the three attributes
            // Initialise reads; with several matches the first result is used, and no match gives
            // null.
            LdapSearchResults res = conn.Search(Setting("LDAPBaseDN"), LdapConnection.SCOPE_SUB, Filter(account),
                new string[] { "mail", "userPrincipalName", "dNSHostName" }, false);
            return res.hasMore() ? res.next() : null;
        }

        private static string Value(LdapEntry e, string name) {
            LdapAttribute a = e.getAttribute(name);
            return a == null ? null : a.StringValue;
        }

        /// <summary>
        /// Fills the caller's ids from the directory: the account, mail, UPN, DNS name and the
        /// default id (mail for a user, DNS name for a computer), then each id's domain, agent and
        /// agent certificate. False when the caller or the directory entry is missing.
        /// </summary>
        public bool Initialise() {
            // Takes the identity the host put on the thread; an anonymous or unnamed caller ends
            // here with false and nothing filled.
            System.Security.Principal.IIdentity caller = Thread.CurrentPrincipal == null ? null : Thread.CurrentPrincipal.Identity;
            if (caller == null || !caller.IsAuthenticated || String.IsNullOrEmpty(caller.Name)) {
                logger.WriteEntry("wsMeldavel", "Initialise: caller is not authenticated", EventLogEntryType.Warning, LogWriter.addinEventIds.GeneralError);
                return false;
            }
            string account = caller.Name.Substring(caller.Name.IndexOf('\\') + 1);
            try {
                LdapEntry e = FindAccount(OpenDirectory(), account);
                if (e == null) {
                    logger.WriteEntry("wsMeldavel", "Initialise: no directory entry for " + account, EventLogEntryType.Warning, LogWriter.addinEventIds.GeneralError);
                    return false;
                }
                clientIDs[0] = account;
                clientIDs[1] = Value(e, "mail");
                clientIDs[2] = Value(e, "userPrincipalName");
                clientIDs[3] = Value(e, "dNSHostName");
                // A computer has a dNSHostName, so its default id is its DNS name; a user has none
                // and falls back to mail, which may itself be null.
                clientIDs[4] = clientIDs[3] ?? clientIDs[1];
            } catch (LdapException ex) {
                // Drops the shared connection so that the next OpenDirectory reconnects;
                // exceptions other than LdapException are not caught here and reach the caller.
                directory = null;
                logger.WriteEntry("wsMeldavel", "Initialise: directory lookup failed", ex, EventLogEntryType.Error, LogWriter.addinEventIds.GeneralError);
                return false;
            }
            // Starts at 1 because the bare account has no domain part, so CertAuthN on the Account
            // slot returns false while AgentCerts[0] stays null.
            for (int i = 1; i < clientIDs.Length; i++) {
                if (clientIDs[i] == null)
                    continue;
                clientDomains[i] = CDTableHandles.GetIDNames(clientIDs[i])[1];
                agentIds[i] = Setting("AgentName") + "@" + clientDomains[i];
                string pfx = Path.Combine(Setting("AgentCertFolder"), agentIds[i] + ".pfx");
                // A wrong AgentCertPassword or a damaged file makes the X509Certificate2
                // constructor throw CryptographicException, which Initialise does not catch.
                if (File.Exists(pfx))
                    AgentCerts[i] = new X509Certificate2(pfx, Setting("AgentCertPassword"), X509KeyStorageFlags.Exportable);
            }
            return true;
        }

        /// <summary>
        /// Starts a new back-end session.
        /// </summary>
        public void UserStartLogin() {
            // Replacing the container drops the old session cookie, so calls made before the next
            // CertAuthN go without a session.
            cookies = new CookieContainer();
        }

        /// <summary>
        /// Signs in to the back end as the agent of slot t, acting for the slot's id, with the
        /// agent certificate; the session cookie is kept and authzs[t] set from the answer.
        /// </summary>
        public bool CertAuthN(ClientIdType t) {
            int i = (int) t;
            if (AgentCerts[i] == null || clientIDs[i] == null) {
                logger.WriteEntry("wsMeldavel", "CertAuthN: no agent certificate for " + clientIDs[i], EventLogEntryType.Warning, LogWriter.addinEventIds.GeneralError);
                return false;
            }
            string url = Setting("LoginURL") + "?AgentId=" + Uri.EscapeDataString(agentIds[i]) + "&TargetId=" + Uri.EscapeDataString(clientIDs[i]);
            // Only the certificate's DER bytes are sent, as base64 inside a JSON string literal
            // (hence the added quotes). A non-success status makes GetResponse throw, so RESTCall
            // returns null and this method returns false.
            using (HttpWebResponse resp = RESTCall(url, "POST", "\"" + Convert.ToBase64String(AgentCerts[i].RawData) + "\"")) {
                if (resp == null)
                    return false;
                // A body that does not match AuthZClass throws SerializationException to the
                // caller, and authzs[i] then keeps its earlier value.
                authzs[i] = (AuthZClass) new DataContractJsonSerializer(typeof(AuthZClass)).ReadObject(resp.GetResponseStream());
            }
            return true;
        }

        /// <summary>
        /// Reads the profiles and OIDs into the caches and restarts their 8-hour validity.
        /// </summary>
        public void GetPoliciesAndOids() {
            // If the profiles call fails, nothing changes. If only the OIDs call fails, the
            // profiles are already replaced while the OIDs and the expiry stay as they were, so
            // CachedRespPoliciesValid remains false.
            using (HttpWebResponse resp = RESTCall(Setting("ProfilesURL"), "GET", null)) {
                if (resp == null)
                    return;
                CachedRespPolicies = (CertificateProfileTableEntry[]) new DataContractJsonSerializer(typeof(CertificateProfileTableEntry[])).ReadObject(resp.GetResponseStream());
            }
            using (HttpWebResponse resp = RESTCall(Setting("OIDsURL"), "GET", null)) {
                if (resp == null)
                    return;
                CachedAllOids = (CFOID[]) new DataContractJsonSerializer(typeof(CFOID[])).ReadObject(resp.GetResponseStream());
            }
            // Set only after both reads succeed; for example, a load at 09:00 UTC stays valid
            // until 17:00 UTC.
            cacheExpiry = DateTime.UtcNow + TimeSpan.FromHours(8);
        }

        /// <summary>
        /// One call to the back end in this session; the body goes as JSON. Null when it fails.
        /// </summary>
        public HttpWebResponse RESTCall(string url, string method, string body) {
            // Only WebException becomes null; a malformed url (UriFormatException from
            // WebRequest.Create) and other failures reach the caller. The caller owns the returned
            // response and must dispose it.
            try {
                HttpWebRequest req = (HttpWebRequest) WebRequest.Create(url);
                req.Method = method;
                req.CookieContainer = cookies;
                req.Accept = "application/json";
                if (body != null) {
                    byte[] data = Encoding.UTF8.GetBytes(body);
                    req.ContentType = "application/json";
                    // Must be set before GetRequestStream; it is the UTF-8 byte count, which
                    // exceeds body.Length when the text has non-ASCII characters.
                    req.ContentLength = data.Length;
                    using (Stream s = req.GetRequestStream())
                        s.Write(data, 0, data.Length);
                }
                return (HttpWebResponse) req.GetResponse();
            } catch (WebException e) {
                logger.WriteEntry("wsMeldavel", "REST call failed: " + method + " " + url, e, EventLogEntryType.Error, LogWriter.addinEventIds.GeneralError);
                return null;
            }
        }

        /// <summary>
        /// Returns the body verbatim, with no JSON decoding; the caller still owns resp.
        /// </summary>
        public string ParseEnrollGUIDResponse(HttpWebResponse resp) {
            using (StreamReader r = new StreamReader(resp.GetResponseStream()))
                return r.ReadToEnd();
        }

        /// <summary>
        /// Takes ownership of resp and disposes it after reading; a body that does not match
        /// CFCertificateEnroll throws SerializationException.
        /// </summary>
        public CFCertificateEnroll ParseEnrollJSONResponse(HttpWebResponse resp) {
            using (resp)
                return (CFCertificateEnroll) new DataContractJsonSerializer(typeof(CFCertificateEnroll)).ReadObject(resp.GetResponseStream());
        }

        /// <summary>
        /// The template name of a CMC request: the CertificateTemplate value of an
        /// enrollmentNameValuePair in the addAttributes controls; null when there is none.
        /// </summary>
        public string ParseCMCRequestForTemplate(byte[] cmc) {
            // The signed content of the CMS envelope is a DER PKIData; its controls are walked in
            // order, and the first CertificateTemplate pair found wins.
            CmsSignedData signedData = new CmsSignedData(cmc);
            byte[] content = (byte[]) signedData.SignedContent.GetContent();
            CFPKIData pkiData = new CFPKIData((Asn1Sequence) Asn1Object.FromByteArray(content));
            foreach (CFTaggedAttribute control in pkiData.Attributes) {
                if (control.AddAttributes == null)
                    continue;
                foreach (CFCmcAddAttributes add in control.AddAttributes) {
                    foreach (CFAttribute attr in add.Attributes) {
                        // Other attribute types are skipped. Each value of a matching attribute is
                        // read as a sequence of two BMPStrings, name then value, so a value
                        // encoded otherwise throws InvalidCastException; the name match is
                        // case-sensitive.
                        if (attr.TheType.Id != "1.3.6.1.4.1.311.13.2.1")
                            continue;
                        foreach (Asn1Encodable v in attr.TheValues) {
                            Asn1Sequence pair = (Asn1Sequence) v;
                            if (((DerBmpString) pair[0]).GetString() == "CertificateTemplate")
                                return ((DerBmpString) pair[1]).GetString();
                        }
                    }
                }
            }
            return null;
        }

        /// <summary>
        /// One XCEP OID a CFOID; its reference is its index.
        /// </summary>
        public OID[] BuildResponseOIDs(CFOID[] oids) {
            if (oids == null)
                return new OID[0];
            // References are array positions, so the third CFOID becomes reference 2. The OID
            // array passed to BuildEnrollmentPoliciesFromProfiles must therefore be the same one
            // sent in the response.
            OID[] ret = new OID[oids.Length];
            for (int i = 0; i < oids.Length; i++) {
                ret[i] = new OID();
                ret[i].value = oids[i].OID;
                ret[i].group = (uint) oids[i].oidGroup;
                ret[i].oIDReferenceID = i;
                ret[i].defaultName = oids[i].Name;
            }
            return ret;
        }

        private static int FindOID(OID[] oids, uint group, string name, string value) {
            foreach (OID o in oids) {
                // Returns the first match in array order. A null name or value matches anything;
                // the name compares case-insensitively and the value exactly. -1 means no match.
                if (o.group == group && (name == null || String.Compare(o.defaultName, name, true) == 0) && (value == null || o.value == value))
                    return o.oIDReferenceID;
            }
            return -1;
        }

        /// <summary>
        /// One enrolment policy a profile, system profiles left out; a profile whose template OID
        /// is not among the OIDs has no policy.
        /// </summary>
        public CertificateEnrollmentPolicy[] BuildEnrollmentPoliciesFromProfiles(AuthZClass authz, CertificateProfileTableEntry[] profiles, OID[] oids) {
            List<CertificateEnrollmentPolicy> ret = new List<CertificateEnrollmentPolicy>();
            // Null input gives an empty array, never null.
            if (profiles == null || oids == null)
                return ret.ToArray();
            foreach (CertificateProfileTableEntry p in profiles) {
                // System profiles are matched case-insensitively by RowKey and are never offered,
                // whatever the caller's permissions.
                if (AuthZClass.systemCertProfiles.Any(s => String.Compare(s, p.RowKey, true) == 0))
                    continue;
                // The policy's OID is the EnrolmentObject OID whose name equals the profile name;
                // a profile without one is left out with no log entry.
                int policyOID = FindOID(oids, (uint) CFOID.OidGroup.EnrolmentObject, p.RowKey, null);
                if (policyOID < 0)
                    continue;
                // With a null authz every policy is still listed, but with enroll and autoEnroll
                // false.
                bool enroll = authz != null && authz.HoldsEnrollGroup(p.EnrollGroup);

                Attributes a = new Attributes();
                a.commonName = p.RowKey;
                a.policySchema = 2;
                a.certificateValidity = new CertificateValidity();
                // The cast to ulong comes before the multiplication, so the product cannot
                // overflow int: 365 days gives 31,536,000 seconds, and CertificateExpiryDays of 30
                // gives a renewal period of 2,592,000 seconds.
                a.certificateValidity.validityPeriodSeconds = (ulong) p.CertificateLifeDays * 86400;
                a.certificateValidity.renewalPeriodSeconds = (ulong) p.CertificateExpiryDays * 86400;
                a.permission = new EnrollmentPermission();
                a.permission.enroll = enroll;
                a.permission.autoEnroll = enroll;
                a.privateKeyAttributes = new PrivateKeyAttributes();
                // Fixed for every profile whatever its settings, as are policySchema 2 and
                // revision 1.0.
                a.privateKeyAttributes.minimalKeyLength = 2048;
                a.revision = new Revision();
                a.revision.majorRevision = 1;
                a.revision.minorRevision = 0;
                a.privateKeyFlags = (uint) (p.ArchiveKey ? MyEnums.privateKeyFlagValues.ArchivePrivateKey : MyEnums.privateKeyFlagValues.None);
                a.subjectNameFlags = SubjectNameFlags(p.SubjectNameContents);

                // The EKU extension is added only when the OID table has
                // X509Extensions.ExtendedKeyUsage.Id in the Extension group and the profile lists
                // EKUs; otherwise extensions stays null.
                int ekuOID = FindOID(oids, (uint) CFOID.OidGroup.Extension, null, X509Extensions.ExtendedKeyUsage.Id);
                if (ekuOID >= 0 && !String.IsNullOrEmpty(p.EKUOIDs)) {
                    Extension ext = new Extension();
                    ext.oIDReference = ekuOID;
                    ext.critical = false;
                    // Entries may be separated by commas, semicolons or spaces, with empty entries
                    // dropped, so "1.2.3, 1.2.4" gives two OIDs. An entry that is not a valid
                    // dotted OID makes DerObjectIdentifier throw, and the whole build fails.
                    ext.value = new ExtendedKeyUsage(p.EKUOIDs.Split(new char[] { ',', ';', ' ' }, StringSplitOptions.RemoveEmptyEntries)
                        .Select(o => new DerObjectIdentifier(o)).ToList()).GetDerEncoded();
                    a.extensions = new Extension[] { ext };
                }

                CertificateEnrollmentPolicy policy = new CertificateEnrollmentPolicy();
                policy.policyOIDReference = policyOID;
                // Every policy points at the first entry of the response's CA list.
                policy.cAs = new int[] { 0 };
                policy.attributes = a;
                ret.Add(policy);
            }
            return ret.ToArray();
        }

        /// <summary>
        /// MS-CRTD subject name flags for the names a profile asks for; IP addresses and URIs are
        /// supplied by the enrollee.
        /// </summary>
        private static uint SubjectNameFlags(int contents) {
            uint flags = 0;
            // Each profile bit adds its flag independently, so mail and dns together give
            // 0x0C000000, and contents of 0 give 0.
            if ((contents & CertificateProfileTableEntry.subjectNameContentsValues.mail) != 0)
                flags |= 0x04000000;
            if ((contents & CertificateProfileTableEntry.subjectNameContentsValues.dns) != 0)
                flags |= 0x08000000;
            if ((contents & CertificateProfileTableEntry.subjectNameContentsValues.upn) != 0)
                flags |= 0x02000000;
            if ((contents & (CertificateProfileTableEntry.subjectNameContentsValues.ipAddress | CertificateProfileTableEntry.subjectNameContentsValues.uri)) != 0)
                flags |= 0x00010000;
            return flags;
        }

        /// <summary>
        /// Adds the certificate to the account's userCertificate in the directory.
        /// </summary>
        public void PublishUserCertToAD(string account, byte[] cert) {
            LdapConnection conn = OpenDirectory();
            LdapEntry e = FindAccount(conn, account);
            if (e == null) {
                logger.WriteEntry("wsMeldavel", "PublishUserCertToAD: no directory entry for " + account, EventLogEntryType.Error, LogWriter.addinEventIds.GeneralError);
                return;
            }
            // Novell's LdapAttribute takes sbyte[]; BlockCopy keeps each bit pattern (0xFF becomes
            // -1), so the directory receives the same bytes.
            sbyte[] value = new sbyte[cert.Length];
            Buffer.BlockCopy(cert, 0, value, 0, cert.Length);
            // The directory refuses an ADD of a value the attribute already holds; that and any
            // other LdapException reach the caller, and the shared connection is not dropped.
            conn.Modify(e.DN, new LdapModification(LdapModification.ADD, new LdapAttribute("userCertificate;binary", value)));
        }
    }
}
