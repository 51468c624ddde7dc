/*
 * Decides what a caller may do against the certificate authority, using an identity built from
 * claims or from fixed presets. Each constructor fills four properties: the acting agent, the end
 * entity acted for, a permission bit set and a space-separated role string. The claims constructor
 * reads the claims in three passes, because the agent check needs the end entity to be set first.
 * The two IsAuthorised overloads then read that state. One tests a web API and verb against a
 * fixed permission table. The other tests a message verb; when agent and end entity differ, it
 * first requires a matching domain and the on-behalf flag, and for enrolment it also reads the
 * profile's enrol group from the global profile table.
 */
using System;
using System.Security.Claims;



namespace IxbeTec
{
    public class AuthZClass
    {
        /// <summary>
        /// The identity being acted for, which is compared and domain-matched against AgentID. The
        /// claims constructor lower-cases it, and a TargetId argument replaces it.
        /// </summary>
        public String EndEntityID { get; set; }
        /// <summary>
        /// The identity making the request. It equals EndEntityID when a caller acts for itself,
        /// and it stays null after the claims constructor when no agent claim passes the domain
        /// check.
        /// </summary>
        public String AgentID { get; set; }
        public MeldavelCAEnums.CAPermissions CAPermission { get; set; }
        /// <summary>
        /// Role names separated by spaces. After the claims constructor this always ends with the
        /// authenticated role, even with no role claim, because appending to a null string gives
        /// just the appended text.
        /// </summary>
        public String CertificateProfilePermissions { get; set; }

        /// <summary>
        /// Returns the text after the first '@' or, failing that, after the first '.'. For example,
        /// name@domain and host.domain both give domain, and an ID with neither character gives
        /// null.
        /// </summary>
        public String getSuffix()
        {
            int index = EndEntityID.IndexOf('@');
            if (index < 0)
                index = EndEntityID.IndexOf('.');
            if (index >= 0)
                return EndEntityID.Substring(index + 1);
            else
                return null;
        }

        
        /// <summary>
        /// Profile names that an external enrolment message may never request; the enrol branch of
        /// IsAuthorised compares against them case-insensitively.
        /// </summary>
        public static string[] systemCertProfiles = { "RootCA", "", "IntermediateCA", "IssuingCA", "KeyExchange", "OCSPSigning" }; 

        public const String anonId = "iot@iot.anon.meldavel.com";
        /// <summary>
        /// GetCAName maps this anonymous domain to the anonymous root CA instead of building a
        /// per-suffix CA name.
        /// </summary>
        public const String anonIdSuffix = "iot.anon.meldavel.com";
        public const String systemId = "system";
        public const String CreateContactId = "contact";
        public const String AnonUserRole = "anonymous";
        public const String AuthenticateUserRole = "authenticated";


        /// <summary>
        /// Rows are indexed by the web API enum value and columns by the verb enum value; each cell
        /// is a permission mask. A caller passes a cell when its permission shares at least one bit
        /// with that mask, so a cell combining two flags admits holders of either flag.
        /// </summary>
        private MeldavelCAEnums.CAPermissions[][] WebAPIAuthZBlock =
            {
                new MeldavelCAEnums.CAPermissions[] {
                    MeldavelCAEnums.CAPermissions.ManageCertificates|MeldavelCAEnums.CAPermissions.ViewCA,
                    MeldavelCAEnums.CAPermissions.Deny,
                    MeldavelCAEnums.CAPermissions.ManageCertificates,
                    MeldavelCAEnums.CAPermissions.Deny
                },
                new MeldavelCAEnums.CAPermissions[] {
                    MeldavelCAEnums.CAPermissions.AdminCA|MeldavelCAEnums.CAPermissions.ViewCA,
                    MeldavelCAEnums.CAPermissions.Deny,
                    MeldavelCAEnums.CAPermissions.Deny,
                    MeldavelCAEnums.CAPermissions.Deny
                },
                new MeldavelCAEnums.CAPermissions[] {
                    MeldavelCAEnums.CAPermissions.AdminCA|MeldavelCAEnums.CAPermissions.ViewCA,
                    MeldavelCAEnums.CAPermissions.Deny,
                    MeldavelCAEnums.CAPermissions.Deny,
                    MeldavelCAEnums.CAPermissions.Deny
                },
                new MeldavelCAEnums.CAPermissions[] {
                    MeldavelCAEnums.CAPermissions.AdminCA|MeldavelCAEnums.CAPermissions.ViewCA,
                    MeldavelCAEnums.CAPermissions.Deny,
                    MeldavelCAEnums.CAPermissions.Deny,
                    MeldavelCAEnums.CAPermissions.Deny
                },
                new MeldavelCAEnums.CAPermissions[] {
                    MeldavelCAEnums.CAPermissions.RestoreKeys,
                    MeldavelCAEnums.CAPermissions.Deny,
                    MeldavelCAEnums.CAPermissions.ManageCertificates,
                    MeldavelCAEnums.CAPermissions.Deny
                }
            };

        /// <summary>
        /// Starts as the anonymous identity with no permissions and only the anonymous role.
        /// </summary>
        public AuthZClass()
        {
            AgentID = anonId;
            EndEntityID = anonId;
            CAPermission = MeldavelCAEnums.CAPermissions.None;
            CertificateProfilePermissions = AnonUserRole;
        }
        public AuthZClass(
            string agentid,
            string endentityid,
            MeldavelCAEnums.CAPermissions perm,
            string certificateProfilePermissions
            )
        {
            AgentID = agentid;
            EndEntityID = endentityid;
            this.CAPermission = perm;
            this.CertificateProfilePermissions = AuthenticateUserRole;
        }

        /// <summary>
        /// Only the exact string "system" yields the system identity with the System flag; any
        /// other value, including null, gives the anonymous identity.
        /// </summary>
        public AuthZClass(string id)
        {
            if (id == systemId)
            {
                AgentID = systemId;
                EndEntityID = systemId;
                CAPermission = MeldavelCAEnums.CAPermissions.System;
                CertificateProfilePermissions = AuthenticateUserRole;
            }
            else
            {
                AgentID = anonId;
                EndEntityID = anonId;
                CAPermission = MeldavelCAEnums.CAPermissions.None;
                CertificateProfilePermissions = AnonUserRole;
            }
        }
        /// <summary>
        /// Builds the caller from claims. Without a principal, the caller is anonymous.
        /// </summary>
        public AuthZClass(System.Security.Claims.ClaimsPrincipal theuser, string TargetId = null)
        {

            if (theuser == null)
            {
                AgentID = anonId;
                EndEntityID = anonId;
                CAPermission = MeldavelCAEnums.CAPermissions.None;
                CertificateProfilePermissions = AnonUserRole;
                return;
            }
            // If a claim type appears more than once, the last claim of that type wins. A
            // permission claim value that is not numeric makes Convert.ToInt32 throw.
            foreach (System.Security.Claims.Claim c in ((System.Security.Claims.ClaimsPrincipal)theuser).Claims)
            {
                if (c.Type== "http://Meldavel.com/permissionclaims")
                {
                    CAPermission = (MeldavelCAEnums.CAPermissions)(Convert.ToInt32(c.Value));
                }
                if (c.Type == "http://Meldavel.com/certProfilePermissionclaims")
                {
                    CertificateProfilePermissions = c.Value.ToLower();
                }
            }
            // This pass must finish before the agent pass, because the agent's domain is checked
            // against the end entity set here.
            foreach (System.Security.Claims.Claim c in ((System.Security.Claims.ClaimsPrincipal)theuser).Claims)
            {
                if (c.Type == "http://Meldavel.com/endentityclaim")
                {
                    string s = c.Value.ToLower();
                    EndEntityID = s;
                }
            }
            foreach (System.Security.Claims.Claim c in ((System.Security.Claims.ClaimsPrincipal)theuser).Claims)
            {
                if (c.Type == "http://Meldavel.com/agentidclaim")
                {
                    string s = c.Value.ToLower();
                    char[] delimiterChars = { '@' };
                    // The agent is accepted only when both IDs have exactly one '@' and the same
                    // text after it. For example, agent a@d with end entity b@d is accepted, while
                    // a@d with b@e, or an end entity with no '@', leaves AgentID null, and the
                    // message overload then refuses everything.
                    string[] domainAgent = s.Split(delimiterChars);
                    // Without an endentity claim there is no domain to match, so the agent is not
                    // taken.
                    string[] domainEndEntity = (this.EndEntityID ?? "").Split(delimiterChars);
                    // allowed to act as another entity in the same domain
                    if (domainAgent.Length == 2 && domainEndEntity.Length == 2 && domainAgent[1] == domainEndEntity[1])
                        AgentID = s;
                }
            }
            // Every claims-built caller also holds the authenticated role, appended after any role
            // claim.
            CertificateProfilePermissions += " " + AuthenticateUserRole;
            // The target replaces the end entity only after the agent domain check, so the message
            // overload re-checks the domain against the target.
            if (TargetId != null)
                EndEntityID = TargetId;
        }


        /// <summary>
        /// Looks up the caller's permission in WebAPIAuthZBlock. An API or verb value beyond the
        /// table's bounds is refused.
        /// </summary>
        public bool IsAuthorised(MeldavelCAEnums.CAWebAPIs theAPI, MeldavelCAEnums.WebAPIVerbs verb)
        {
            // Bit 0x10000 is cleared before the test, so holding that bit alone never grants a web
            // API.
            MeldavelCAEnums.CAPermissions A = CAPermission & 
                ~((MeldavelCAEnums.CAPermissions)0x10000);
            if (((int)theAPI < WebAPIAuthZBlock.Length) &&
                ((int)verb < WebAPIAuthZBlock[(int)theAPI].Length) &&
                ((A & WebAPIAuthZBlock[(int)theAPI][(int)verb]) != 0)
                )
                return true;
            return false;
        }

        /// <summary>
        /// The permission string holds role names between spaces; a caller holds a profile's
        /// enrol group when one role is "request_all" or equals the group as a whole.
        /// </summary>
        public bool HoldsEnrollGroup(string enrollGroup)
        {
            // A null permission string gives no roles. Because empty entries are dropped, a null
            // enrolGroup matches nothing, so only request_all admits it.
            string[] roles = (CertificateProfilePermissions ?? "").Split(new[] { ' ' }, StringSplitOptions.RemoveEmptyEntries);
            return Array.IndexOf(roles, "request_all") >= 0 || Array.IndexOf(roles, enrollGroup) >= 0;
        }

        /// <summary>
        /// Authorises a message verb. The ExternalMessage flag shuts out the internal-only verbs
        /// and the system certificate profiles.
        /// </summary>
        public bool IsAuthorised(Boolean ExternalMessage, CDPKICAMessage.VELVODEXMessageVerb theVerb, string CertProfile)
        {
            // Without an agent taken from the claims nobody acts, so nothing is authorised.
            if (this.AgentID == null)
                return false;

            // Acting for another identity needs two things: the target's domain (the text after
            // '@', else after '.', else the whole ID) must equal the agent's domain, and the
            // caller must hold OnBehalf. For example, agent x@d acting for host.d compares d with
            // d.
            if (this.EndEntityID != this.AgentID)
            {
                string targetDomain = this.EndEntityID;
                int index = EndEntityID.IndexOf('@');
                if (index >= 0)
                    targetDomain = EndEntityID.Substring(index + 1);
                else
                {
                    index = EndEntityID.IndexOf('.');
                    if (index >= 0)
                        targetDomain = EndEntityID.Substring(index + 1);
                }
                // The agent's domain is split only on '@'; an agent ID without '@' is compared as
                // a whole.
                string agentDomain = AgentID;
                index = AgentID.IndexOf('@');
                if (index >= 0)
                    agentDomain = AgentID.Substring(index + 1);
                if (targetDomain.CompareTo(agentDomain) != 0)
                    return false;
                if (!this.CAPermission.HasFlag(MeldavelCAEnums.CAPermissions.OnBehalf))
                    return false;
            }
            // Each case returns true on a grant. A break means a refusal, through the final return
            // false.
            switch (theVerb)
            {
                // This verb and the next three are internal only: external messages are refused,
                // and internal ones need the System flag.
                case CDPKICAMessage.VELVODEXMessageVerb.PublishCRL:
                    if (ExternalMessage)
                        return false;
                    if (this.CAPermission.HasFlag(MeldavelCAEnums.CAPermissions.System))
                        return true;
                    break;
                case CDPKICAMessage.VELVODEXMessageVerb.RenewCACerts:
                    if (ExternalMessage)
                        return false;
                    if (this.CAPermission.HasFlag(MeldavelCAEnums.CAPermissions.System))
                        return true;
                    break;
                case CDPKICAMessage.VELVODEXMessageVerb.ModifyCertificateProfile:
                    if (ExternalMessage)
                        return false;
                    if (this.CAPermission.HasFlag(MeldavelCAEnums.CAPermissions.System))
                        return true;
                    break;
                case CDPKICAMessage.VELVODEXMessageVerb.CreateCA:
                    if (ExternalMessage)
                        return false;
                    if (this.CAPermission.HasFlag(MeldavelCAEnums.CAPermissions.System))
                        return true;
                    break;
                case CDPKICAMessage.VELVODEXMessageVerb.EndEEntityCertificateEnroll:
                    if (ExternalMessage)
                    {
                        // External messages cannot enrol into any system profile, whatever the
                        // letter case of the profile name.
                        foreach (string profile in systemCertProfiles)
                        {
                            if (CertProfile.ToLower() == profile.ToLower())
                                return false;
                        }
                    }
                    // The profile is read from the Global partition. If no entry exists, the group
                    // passed on is null, so only a caller holding request_all can enrol.
                    CertificateProfileTableEntry cpte =
                        CertificateProfileTableEntryAccess.ReadCertificateProfileTableEntry("Global", CertProfile);
                    if (HoldsEnrollGroup(cpte == null ? null : cpte.EnrollGroup))
                        return true;
                    break;
                // This verb and the next three allow self-service. Acting for another identity
                // passes the on-behalf check above and then still needs the specific flag.
                case CDPKICAMessage.VELVODEXMessageVerb.ContactEncryptionCertEnroll:
                    if (this.AgentID == this.EndEntityID)
                        return true;
                    if (this.CAPermission.HasFlag(MeldavelCAEnums.CAPermissions.ContactCert))
                        return true;
                    break;
                case CDPKICAMessage.VELVODEXMessageVerb.RevokeCertificate:
                    if (this.AgentID == this.EndEntityID)
                        return true;
                    if (this.CAPermission.HasFlag(MeldavelCAEnums.CAPermissions.ManageCertificates))
                        return true;
                    break;
                case CDPKICAMessage.VELVODEXMessageVerb.DeleteArchivedKey:
                    if (this.AgentID == this.EndEntityID)
                        return true;
                    if (this.CAPermission.HasFlag(MeldavelCAEnums.CAPermissions.ManageCertificates))
                        return true;
                    break;
                case CDPKICAMessage.VELVODEXMessageVerb.GetP12:
                    if (this.AgentID == this.EndEntityID)
                        return true;
                    if (this.CAPermission.HasFlag(MeldavelCAEnums.CAPermissions.RestoreKeys))
                        return true;
                    break;
                // This verb and ContactDelete have no permission flag, so they are granted only
                // when the caller acts for itself.
                case CDPKICAMessage.VELVODEXMessageVerb.GetP12Response:
                    if (this.AgentID == this.EndEntityID)
                        return true;
                    break;
                case CDPKICAMessage.VELVODEXMessageVerb.ContactDelete:
                    if (this.AgentID == this.EndEntityID)
                        return true;
                    break;
                // CAConfig ignores ExternalMessage and self-service; it depends only on AdminCA.
                case CDPKICAMessage.VELVODEXMessageVerb.CAConfig:
                    if (this.CAPermission.HasFlag(MeldavelCAEnums.CAPermissions.AdminCA))
                        return true;
                    break;

                default:
                    break;
            }
            
            // Verbs without a case, and cases that break, are refused.
            return false;
        }
        
    }
}
