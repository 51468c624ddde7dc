/*
 * Answers the XCEP GetPolicies call with a policy response that directs clients to the WSTEP
 * enrollment URI. A WSUtilClass helper is created and initialised, then starts the user login.
 * Only if certificate authentication succeeds does it fetch profiles and OIDs, which are read back
 * from static fields on WSUtilClass. The OID list and the enrollment policies are built from
 * these, and one CA entry is added whose certificate is downloaded from an AIA location. Failures
 * return either a fixed-content response or an empty one rather than a fault.
 */
using ExternalSharedCFClassLibrary;
using System;
using System.Diagnostics;
using System.Net;
using System.Security.Cryptography.X509Certificates;

namespace wsMeldavel.XCEP
{
    /// <summary>
    /// This class implements the service contract for the 
    /// XCEP (X.509 Certificate Enrollment Policy) service, pointing
    /// clients to the WSTEP enrollment service
    /// </summary>
    public class wsMeldavelXCEP : IwsMeldavelXCEP
    {
        /// <summary>
        /// This method processes Windows XCEP GetPolicies Requests
        /// </summary>
        /// <param name="request">A GetPolicies Client Request</param>
        /// <returns>The XCEP Response with policies payload</returns>
        public GetPoliciesResponse GetPolicies(GetPoliciesRequest request)
        {
            CA[] CAs; OID[] Oids;

            try
            {
                WSUtilClass.logger.WriteEntry("wsMeldavel", "GetPolicies Called", EventLogEntryType.Information, LogWriter.addinEventIds.WSTEPError);

                WSUtilClass m_tool = new WSUtilClass();

                // If initialisation fails, the caller still gets a well-formed response with no
                // CAs, no policies and one fixed OID entry. It keeps the same friendly name,
                // policy ID and 8-hour refresh as the normal path.
                if (!m_tool.Initialise())
                {
                    Response response1 = new Response();
                    CA[] CAs1 = new CA[0];
                    OID[] Oids1 = new OID[1];
                    Oids1[0] = new OID();
                    Oids1[0].defaultName = "TestOID";
                    Oids1[0].group = 1;
                    Oids1[0].oIDReferenceID = 0;
                    Oids1[0].value = "1.2.3.4.5.6.7.8.9";

                    response1.nextUpdateHours = 8;
                    response1.policiesNotChanged = false;
                    response1.policyFriendlyName = WSUtilClass.PolicyFriendlyName;
                    response1.policyID = WSUtilClass.PolicyGUID;
                    response1.policies = new CertificateEnrollmentPolicy[0];

                    GetPoliciesResponse response = new GetPoliciesResponse(response1, CAs1, Oids1);

                    WSUtilClass.logger.WriteEntry("wsMeldavel", "Failed to Initialise", EventLogEntryType.Error, LogWriter.addinEventIds.GeneralError);

                    return response;
                }

                m_tool.UserStartLogin();

                CertificateProfileTableEntry[] profiles = null;
                CFOID[] AllOIDs = null;

                // When certificate authentication fails, profiles and AllOIDs stay null and are
                // passed as null to the two builder calls below.
                if (m_tool.CertAuthN(WSUtilClass.ClientIdType.DefaultID))
                {
                    m_tool.GetPoliciesAndOids();

                    // GetPoliciesAndOids returns nothing here, and its results come from static
                    // WSUtilClass fields, so they are shared by every instance.
                    profiles = WSUtilClass.CachedRespPolicies;
                    AllOIDs = WSUtilClass.CachedAllOids;
                }

                OID[] respOids = m_tool.BuildResponseOIDs(AllOIDs);

                // This must come after BuildResponseOIDs because respOids is an input to the
                // policy builder.
                CertificateEnrollmentPolicy[] policies = m_tool.BuildEnrollmentPoliciesFromProfiles(m_tool.authzs[4], profiles, respOids);

                Response response2 = new Response();
                response2.policies = policies;
                response2.nextUpdateHours = 8;
                response2.policiesNotChanged = false;
                response2.policyFriendlyName = WSUtilClass.PolicyFriendlyName;
                response2.policyID = WSUtilClass.PolicyGUID;

                // Certificate Authority populate here
                CAs = new CA[1];
                WebClient wCert = new WebClient();
                // k only takes the value 0, so exactly one CA is produced, with cAReferenceID 0.
                for (int k = 0; k < 1; k++)
                {
                    CAs[k] = new CA();
                    // AIAPrefix is filled with a shard ID made from CANames[0] plus
                    // clientDomains[4], and then CA name, domain and ".crt" are appended. The
                    // whole path is then lowercased, so CA name "CA1" with domain ".x" gives a
                    // file part of "ca1.x.crt".
                    string pathCert = String.Format(WSUtilClass.AIAPrefix, WSUtilClass.GetShardID(m_tool.CANames[0] + m_tool.clientDomains[4])) + m_tool.CANames[k] + m_tool.clientDomains[4] + ".crt";
                    pathCert = pathCert.ToLower();
                    try
                    {
                        // A failed download is swallowed, leaving certificate null while the CA
                        // entry is still filled in and returned.
                        CAs[k].certificate = wCert.DownloadData(pathCert);
                    }
                    catch
                    {
                    }
                    CAs[k].cAReferenceID = k;
                    CAs[k].enrollPermission = true;
                    CAs[k].uris = new CAURI[1];
                    CAs[k].uris[0] = new CAURI();
                    CAs[k].uris[0].clientAuthentication = 2;
                    CAs[k].uris[0].uri = WSUtilClass.WSTEPURI;
                    CAs[k].uris[0].renewalOnly = false;
                    CAs[k].uris[0].priority = 1;
                }
                GetPoliciesResponse theResponse = new GetPoliciesResponse(response2, CAs, respOids);

                WSUtilClass.logger.WriteEntry("wsMeldavel", "Returning Policies Count = " + response2.policies.Length, EventLogEntryType.Information, LogWriter.addinEventIds.GeneralError);

                return theResponse;
            }
            catch (Exception e)
            {
                LogWriter logger;

                logger = new LogWriter(1);

                // Any exception from the steps above is logged here, and control then falls
                // through to the empty response.
                logger.WriteEntry("wsMeldavel", "GetPolicies Exception ", e, EventLogEntryType.Error, LogWriter.addinEventIds.GeneralError);
            }


            // This Response has no policies, policy ID or refresh hours set, and it goes out with
            // empty CA and OID arrays.
            Response response3 = new Response();
            CAs = new CA[0];
            Oids = new OID[0];
            return new GetPoliciesResponse(response3, CAs, Oids);
        }// end of GetPolicies
    }// end of wsMeldavelXCEP
}// end of wsMeldavel.XCEP namespace
