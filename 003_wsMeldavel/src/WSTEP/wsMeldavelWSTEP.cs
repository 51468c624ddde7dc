/*
 * Serves the IwsMeldavelWSTEP contract. wstep takes a WS-Trust Issue request that carries a base64
 * CMC request, posts it to a REST enrolment endpoint, polls for the issued certificate and wraps
 * the result in a WS-Trust response. ket downloads a key-exchange certificate and returns it in
 * the same response shape. Each call builds its own WSUtilClass and calls Initialise before
 * anything else, while wstep also reads the static policy cache shared across calls and refreshes
 * it only when CachedRespPoliciesValid is false. wstep returns null for some early failures and
 * throws for authentication and post-submission failures, whereas ket logs any exception and
 * returns null.
 */
using System;
using System.ServiceModel;
using System.ServiceModel.Activation;
using wsMeldavel.WSTEP;
using System.Xml;
using System.Net;
using System.Diagnostics;

namespace wsMeldavel.WSTEP
{
    public class wsMeldavelWSTEP : IwsMeldavelWSTEP
    {
        /// <summary>
        /// On success wsResp is replaced by the object BuildRSTR returns, so the instance created
        /// here is only the starting value.
        /// </summary>
        SecurityTokenResponse2 IwsMeldavelWSTEP.wstep(RequestSecurityToken request)
        {
            SecurityTokenResponse2 wsResp = new SecurityTokenResponse2();

            try
            {
                WSUtilClass.logger.WriteEntry("wsMeldavel", "wstep Called", EventLogEntryType.Information, LogWriter.addinEventIds.WSTEPError);
                WSUtilClass Initialise = new WSUtilClass();

                // A failed Initialise ends the call with a null response rather than an exception.
                if (Initialise.Initialise() == false)
                {
                    WSUtilClass.logger.WriteEntry("wsMeldavel", "Enrol for Certificate Initialise Failed", EventLogEntryType.Error, LogWriter.addinEventIds.WSTEPError);
                    return null;
                }

                string requestType = null;
                string csrBase64 = null;

                //get tokenType, requestType form request
                for (int i = 0; i < request.RequestSecurityToken1.Any.Length; i++)
                {
                    // Matching uses XmlElement.Name, the qualified name, so only unprefixed
                    // elements with these exact names are picked up. If an element repeats, the
                    // last occurrence wins. A null Any array throws here, and the outer handler
                    // logs and rethrows it.
                    if (request.RequestSecurityToken1.Any[i].Name == "TokenType")
                    {
                        string tokenType = request.RequestSecurityToken1.Any[i].InnerText;
                    }
                    if (request.RequestSecurityToken1.Any[i].Name == "RequestType")
                    {
                        requestType = request.RequestSecurityToken1.Any[i].InnerText;
                    }
                    if (request.RequestSecurityToken1.Any[i].Name == "BinarySecurityToken")
                    {
                        csrBase64 = request.RequestSecurityToken1.Any[i].InnerText;
                    }
                }

                // Only the WS-Trust Issue request type is accepted, and a BinarySecurityToken must
                // also be present. For example, a request with a different request type, or one
                // without the token, is logged and gets null.
                if ((requestType != "http://docs.oasis-open.org/ws-sx/ws-trust/200512/Issue") || (csrBase64 == null))
                {
                    WSUtilClass.logger.WriteEntry("wsMeldavel", "Request Type Invalid or Bad Request " + requestType + " " + csrBase64, EventLogEntryType.Error, LogWriter.addinEventIds.WSTEPError);
                    return null;
                }

                // Invalid base64 raises a FormatException, which the outer handler logs and
                // rethrows.
                byte[] csrBinary = Convert.FromBase64String(csrBase64);
                string certTemplateName = Initialise.ParseCMCRequestForTemplate(csrBinary);

                if (certTemplateName == null || certTemplateName.Length == 0)
                {
                    WSUtilClass.logger.WriteEntry("wsMeldavel", "wstep no Template in request error", EventLogEntryType.Error, LogWriter.addinEventIds.WSTEPError);
                    return null;
                }

                // Authenticated becomes true before the policy loop only when the cache was stale
                // and CertAuthN succeeded. With a valid cache it stays false, so the login below
                // always runs.
                bool Authenticated = false;

                if (WSUtilClass.CachedRespPoliciesValid == false)
                {
                    Initialise.UserStartLogin();

                    if (Initialise.CertAuthN(WSUtilClass.ClientIdType.DefaultID))
                    {
                        Authenticated = true;
                        Initialise.GetPoliciesAndOids();
                    }
                }

                // Matches the requested template against each cached policy by RowKey and tests
                // the upn bit of SubjectNameContents with a bitwise AND. Every matching entry
                // repeats the same copy.
                foreach (CertificateProfileTableEntry pe in WSUtilClass.CachedRespPolicies)
                {
                    // try and fix public key validation error if encryption key and parameters do not match
                    if (pe.RowKey.CompareTo(certTemplateName) == 0 && (pe.SubjectNameContents & CertificateProfileTableEntry.subjectNameContentsValues.upn) != 0)
                    {
                        // Resetting the flag forces a fresh UserStartLogin and CertAuthN after
                        // slot 4 has been overwritten, even if the stale-cache branch already
                        // logged in.
                        Authenticated = false;      //generate new CMC with UPN cert
                        //Set first index to upn
                        if (Initialise.AgentCerts[2] != null)
                        {
                            // Copies slot 2 of all four parallel arrays into slot 4. Slot 4 of
                            // clientIDs is what the enrolment URL sends as TargetId.
                            Initialise.clientIDs[4] = Initialise.clientIDs[2];
                            Initialise.agentIds[4] = Initialise.agentIds[2];
                            Initialise.AgentCerts[4] = Initialise.AgentCerts[2];
                            Initialise.authzs[4] = Initialise.authzs[2];
                        }
                        else
                        {
                            WSUtilClass.logger.WriteEntry("wsMeldavel", "Client UPN Certificate Missing for " + Initialise.clientIDs[0], EventLogEntryType.Error, LogWriter.addinEventIds.WSTEPError);
                            return null;
                        }
                    }
                }


                // Runs when the cache was valid, when the earlier CertAuthN failed, or when a UPN
                // template reset the flag.
                if (Authenticated == false)
                {
                    Initialise.UserStartLogin();
                    Authenticated = Initialise.CertAuthN(WSUtilClass.ClientIdType.DefaultID);       // create a session
                }

                if (Authenticated)
                {
                    // Send CSR and parameter to web server
                    string SendURL = WSUtilClass.CertEnrollURL + "?CertProfile=" + Uri.EscapeDataString(certTemplateName) + "&is_ECC=false&comment=AutoEnrollment&TargetId=" + Initialise.clientIDs[4];

                    // The template name is URL-escaped, and the body is the base64 CSR wrapped in
                    // double quotes, a JSON string literal. A null HTTP response still returns
                    // null rather than throwing.
                    HttpWebResponse strm = Initialise.RESTCall(SendURL, "POST", "\"" + csrBase64 + "\"");

                    if (strm == null)
                    {
                        WSUtilClass.logger.WriteEntry("wsMeldavel", "Certificate Enroll Failed", EventLogEntryType.Error, LogWriter.addinEventIds.WSTEPError);
                        return null;
                    }

                    //receive response
                    //parse GUID from response stream 
                    string sGuid = Initialise.ParseEnrollGUIDResponse(strm);

                    // The length test runs before the quotes are stripped. A quoted 36-character
                    // GUID is 38 characters long, and anything under 10 is rejected with an
                    // exception.
                    if (sGuid == null || sGuid.Length < 10)
                    {
                        WSUtilClass.logger.WriteEntry("wsMeldavel", "Certificate Enroll Failed - bad GUID " + sGuid, EventLogEntryType.Error, LogWriter.addinEventIds.WSTEPError);
                        throw new Exception("Certificate Enroll Failed - bad GUID " + sGuid);
                    }

                    // strip off Quotes
                    sGuid = sGuid.Replace("\"", "");

                    try
                    {
                        // A malformed value surfaces as CFExceptionClass. It is logged with its
                        // text and rethrown, so the outer handler logs it a second time.
                        IxbeTec.CFInputValidator.IsGuid.check(sGuid, null);
                    }
                    catch (IxbeTec.CFExceptionClass e)
                    {
                        WSUtilClass.logger.WriteEntry("wsMeldavel", "Certificate Enroll Failed - bad GUID " + sGuid + " " + e.ExceptionText, EventLogEntryType.Error, LogWriter.addinEventIds.WSTEPError);
                        throw;
                    }

                    CFCertificateEnroll respJSON = null;

                    //send GUID to retrieve Enroll Response
                    SendURL = WSUtilClass.CertEnrollURL + "?guid=" + sGuid;

                    // The sleep comes before each GET, so even the first poll waits one second. Up
                    // to 20 polls run, about 20 seconds of sleeping in all. A null HTTP response
                    // aborts at once instead of trying the next poll.
                    for (int i = 0; i < 20; i++)
                    {
                        System.Threading.Thread.Sleep(1000);

                        strm = Initialise.RESTCall(SendURL, "GET", null);


                        if (strm == null)
                        {
                            WSUtilClass.logger.WriteEntry("wsMeldavel", "Failed to retrieve issued certificate", EventLogEntryType.Error, LogWriter.addinEventIds.WSTEPError);
                            throw new Exception("Failed to retrieve issued certificate");
                        }
                        // parse enrollment response

                        respJSON = Initialise.ParseEnrollJSONResponse(strm);
                        // Only Cert decides success; CMCResponse may still be null, and BuildRSTR
                        // handles that case.
                        if (respJSON != null && respJSON.Cert != null)
                        {
                            break;
                        }
                    }

                    // Still no certificate after all 20 polls: the enrolment fails, and the outer
                    // handler logs and rethrows.
                    if (respJSON == null || respJSON.Cert == null)
                        throw new Exception("Certificate not issued after 20 polls " + sGuid);
                    string respCert = respJSON.CMCResponse;

                    // Publishes the decoded certificate to AD under clientIDs[0] once for each
                    // cached policy that has this template name and PublishEncryptionCert set.
                    foreach (CertificateProfileTableEntry pe in WSUtilClass.CachedRespPolicies)
                    {
                        if (certTemplateName.CompareTo(pe.RowKey) == 0 && pe.PublishEncryptionCert)
                        {
                            byte[] certBinary = Convert.FromBase64String(respJSON.Cert);
                            Initialise.PublishUserCertToAD(Initialise.clientIDs[0], certBinary);
                        }
                    }

                    // Cert is non-null at this point, so slot 3 of the built response is always
                    // filled here.
                    wsResp = BuildRSTR(respJSON);
                }
                else
                {
                    WSUtilClass.logger.WriteEntry("wsMeldavel", "wstep Failed to Authenticate", EventLogEntryType.Error, LogWriter.addinEventIds.WSTEPError);
                    // Unlike the early validation failures, a failed authentication throws, and
                    // the outer handler logs it and rethrows.
                    throw new Exception("wstep Failed to Authenticate");
                }
                wsResp.RequestSecurityTokenResponseCollection.ToString();
                return wsResp;

            }
            catch (Exception e)
            {
                // Logs message, stack trace, Data and Source, then rethrows so the caller receives
                // the original exception.
                WSUtilClass.logger.WriteEntry("wsMeldavel", "wstep Caught Exception " + e.Message + " " + e.StackTrace + " " + e.Data + e.Source, EventLogEntryType.Error, LogWriter.addinEventIds.WSTEPError);
                throw;
            }
        }
        /// <summary>
        /// Builds one RequestSecurityTokenResponse from the enrolment result and wraps it in a
        /// one-element collection. The children go in a fixed five-slot array in this order:
        /// TokenType, DispositionMessage, the PKCS7 BinarySecurityToken, RequestedSecurityToken and
        /// RequestID.
        /// </summary>
        private SecurityTokenResponse2 BuildRSTR(CFCertificateEnroll respJSON)
        {
            XmlDocument resp = new XmlDocument();

            // Build Tokentype element with URI

            XmlElement tokenType = resp.CreateElement("TokenType", "http://docs.oasis-open.org/ws-sx/ws-trust/200512");
            tokenType.InnerText = "http://docs.oasis-open.org/wss/2004/01/oasis-200401-wss-x509-token-profile-1.0#X509v3";

            // Build DispositionMessage

            XmlElement dispMessage = resp.CreateElement("DispositionMessage", "http://schemas.microsoft.com/windows/pki/2009/01/enrollment");

            // The literal xmlns attribute repeats the namespace given to CreateElement.
            XmlAttribute at10 = resp.CreateAttribute("xmlns");
            at10.Value = "http://schemas.microsoft.com/windows/pki/2009/01/enrollment";
            dispMessage.Attributes.Append(at10);

            // The xml prefix is bound to the XML namespace by definition, so the attribute needs
            // no namespace declaration.
            XmlAttribute at11 = resp.CreateAttribute("xml:lang");
            at11.Value = "en-US";
            dispMessage.Attributes.Append(at11);
            // The disposition is always Issued; this method has no path that reports a pending or
            // denied state.
            dispMessage.InnerText = "Issued";

            // Build RequestedSecurityToken with Security Token from Certificate

            XmlElement reqSecurityToken = resp.CreateElement("BinarySecurityToken", "http://docs.oasis-open.org/wss/2004/01/oasis-200401-wss-wssecurity-secext-1.0.xsd");

            XmlAttribute at00 = resp.CreateAttribute("xmlns");
            at00.Value = "http://docs.oasis-open.org/wss/2004/01/oasis-200401-wss-wssecurity-secext-1.0.xsd";
            reqSecurityToken.Attributes.Append(at00);

            // The ValueType marks slot 2 as a PKCS7 token carrying the CMC response, while slot 3
            // carries the certificate itself as X509v3.
            XmlAttribute at01 = resp.CreateAttribute("ValueType");
            at01.Value = "http://docs.oasis-open.org/wss/2004/01/oasis-200401-wss-wssecurity-secext-1.0.xsd#PKCS7";
            reqSecurityToken.Attributes.Append(at01);

            XmlAttribute at02 = resp.CreateAttribute("EncodingType");
            at02.Value = "http://docs.oasis-open.org/wss/2004/01/oasis-200401-wss-wssecurity-secext-1.0.xsd#base64binary";
            reqSecurityToken.Attributes.Append(at02);

            // With no CMCResponse the element gets no text but is still placed in slot 2.
            if (respJSON != null && respJSON.CMCResponse != null)
            {
                reqSecurityToken.InnerText = respJSON.CMCResponse;
            }
            else reqSecurityToken.InnerText = null;

            // Slots 3 and 4 stay null unless Cert or MyGuid is present, so the Any array can hold
            // null entries.
            XmlElement[] dispMessageAndToken = new XmlElement[5];
            dispMessageAndToken[0] = tokenType;
            dispMessageAndToken[1] = dispMessage;
            dispMessageAndToken[2] = reqSecurityToken;

            // if returned
            if (respJSON != null && respJSON.Cert != null)
            {
                // Built only when a certificate came back, with the certificate's base64 text as
                // content.
                XmlElement BinarySecurityToken1 = resp.CreateElement("BinarySecurityToken", "http://docs.oasis-open.org/wss/2004/01/oasis-200401-wss-wssecurity-secext-1.0.xsd");

                XmlAttribute atr20 = resp.CreateAttribute("xmlns");
                atr20.Value = "http://docs.oasis-open.org/wss/2004/01/oasis-200401-wss-wssecurity-secext-1.0.xsd";
                BinarySecurityToken1.Attributes.Append(atr20);

                XmlAttribute at21 = resp.CreateAttribute("EncodingType");
                at21.Value = "http://docs.oasis-open.org/wss/2004/01/oasis-200401-wss-wssecurity-secext-1.0.xsd#base64binary";
                BinarySecurityToken1.Attributes.Append(at21);

                XmlAttribute at22 = resp.CreateAttribute("ValueType");
                at22.Value = "http://docs.oasis-open.org/wss/2004/01/oasis-200401-wss-x509-token-profile-1.0#X509v3";
                BinarySecurityToken1.Attributes.Append(at22);
                BinarySecurityToken1.InnerText = respJSON.Cert;

                // Build RequestedSecurityToken

                XmlNode KeyExchangeToken1 = resp.CreateNode(XmlNodeType.Element, "RequestedSecurityToken", "http://docs.oasis-open.org/ws-sx/ws-trust/200512");
                KeyExchangeToken1.AppendChild(BinarySecurityToken1);

                // CreateNode with XmlNodeType.Element returns an XmlElement, so the cast holds.
                dispMessageAndToken[3] = (XmlElement)KeyExchangeToken1;
            }
            //RequestID

            if (respJSON != null && respJSON.MyGuid != null)
            {
                // Echoes the enrolment GUID in the enrollment namespace, and only when the
                // response carried one.
                XmlElement RequestID = resp.CreateElement("RequestID", "http://schemas.microsoft.com/windows/pki/2009/01/enrollment");

                XmlAttribute atr30 = resp.CreateAttribute("xmlns");
                atr30.Value = "http://schemas.microsoft.com/windows/pki/2009/01/enrollment";
                RequestID.Attributes.Append(atr30);
                RequestID.InnerText = respJSON.MyGuid;

                dispMessageAndToken[4] = RequestID;
            }

            RequestSecurityTokenResponseType rtResp = new RequestSecurityTokenResponseType();
            rtResp = new RequestSecurityTokenResponseType();
            rtResp.Any = dispMessageAndToken;
            RequestSecurityTokenResponseCollectionType wstepResp = new RequestSecurityTokenResponseCollectionType();
            // The collection always holds exactly one response.
            wstepResp.RequestSecurityTokenResponse = new RequestSecurityTokenResponseType[1] { rtResp };
            return new SecurityTokenResponse2(wstepResp);

        }

        /// <summary>
        /// Returns the key-exchange certificate nested as RequestedSecurityToken, then
        /// KeyExchangeToken, then BinarySecurityToken. Any failure, including a failed download,
        /// ends in a logged null.
        /// </summary>
        SecurityTokenResponse2 IwsMeldavelWSTEP.ket(RequestSecurityToken request)
        {

            try
            {
                WSUtilClass.logger.WriteEntry("wsMeldavel", "ket Called", EventLogEntryType.Information, LogWriter.addinEventIds.KEKError);
                WSUtilClass Initialise = new WSUtilClass();

                if (Initialise.Initialise() == false)
                {
                    WSUtilClass.logger.WriteEntry("wsMeldavel", "Get Key Exchange Certificate Initialise Failed", EventLogEntryType.Error, LogWriter.addinEventIds.KEKError);
                    return null;
                }

                //
                // Get Certificates from Provisioning Location
                //
                // Download KEK from DC - if DC not reachable - fail

                WebClient Http = new WebClient();
                byte[] DCCert = null;

                // The URL is KEKPrefix formatted with the shard ID of CANames[0] +
                // clientDomains[4], followed by that same string and .crt. The whole URL, prefix
                // included, is then lowercased.
                string DCURL = string.Format(WSUtilClass.KEKPrefix, WSUtilClass.GetShardID(Initialise.CANames[0] + Initialise.clientDomains[4])) +
                    Initialise.CANames[0] + Initialise.clientDomains[4] + ".crt";
                DCURL = DCURL.ToLower();
                // A failed download is swallowed and leaves DCCert null. Convert.ToBase64String
                // then throws ArgumentNullException further down, and the outer catch turns it
                // into a null return.
                try
                {
                    DCCert = Http.DownloadData(DCURL);
                }
                catch
                {
                }

                // build response and return
                XmlDocument resp = new XmlDocument();

                RequestSecurityTokenResponseType rtResp = new RequestSecurityTokenResponseType();
                // Two slots: the TokenType and the RequestedSecurityToken wrapper.
                rtResp.Any = new XmlElement[2];
                rtResp.Any[0] = resp.CreateElement("TokenType", "http://docs.oasis-open.org/ws-sx/ws-trust/200512");
                rtResp.Any[0].InnerText = "http://docs.oasis-open.org/wss/2004/01/oasis-200401-wss-x509-token-profile-1.0#X509v3";

                // Build Key Exchange Token with Security Token from DC Certificate

                XmlElement BinarySecurityToken1 = resp.CreateElement("BinarySecurityToken", "http://docs.oasis-open.org/wss/2004/01/oasis-200401-wss-wssecurity-secext-1.0.xsd");

                XmlAttribute atr10 = resp.CreateAttribute("xmlns");
                atr10.Value = "http://docs.oasis-open.org/wss/2004/01/oasis-200401-wss-wssecurity-secext-1.0.xsd";
                BinarySecurityToken1.Attributes.Append(atr10);

                XmlAttribute at11 = resp.CreateAttribute("EncodingType");
                at11.Value = "http://docs.oasis-open.org/wss/2004/01/oasis-200401-wss-wssecurity-secext-1.0.xsd#base64binary";
                BinarySecurityToken1.Attributes.Append(at11);

                XmlAttribute at12 = resp.CreateAttribute("ValueType");
                at12.Value = "http://docs.oasis-open.org/wss/2004/01/oasis-200401-wss-x509-token-profile-1.0#X509v3";
                BinarySecurityToken1.Attributes.Append(at12);
                BinarySecurityToken1.InnerText = Convert.ToBase64String(DCCert);

                // Build KeyExchangeToken

                XmlNode KeyExchangeToken1 = resp.CreateNode(XmlNodeType.Element, "KeyExchangeToken", "http://docs.oasis-open.org/ws-sx/ws-trust/200512");
                KeyExchangeToken1.AppendChild(BinarySecurityToken1);

                // Nesting the KeyExchangeToken inside RequestedSecurityToken gives slot 1 a single
                // root element.
                XmlNode KeyExchangeToken2 = resp.CreateNode(XmlNodeType.Element, "RequestedSecurityToken", "http://docs.oasis-open.org/ws-sx/ws-trust/200512");
                KeyExchangeToken2.AppendChild(KeyExchangeToken1);

                rtResp.Any[1] = (XmlElement)KeyExchangeToken2;
                RequestSecurityTokenResponseCollectionType wstepResp = new RequestSecurityTokenResponseCollectionType();
                wstepResp.RequestSecurityTokenResponse = new RequestSecurityTokenResponseType[1] { rtResp };
                return new SecurityTokenResponse2(wstepResp);
            }
            catch (Exception e)
            {
                // No rethrow here, so every exception becomes a null return after logging.
                WSUtilClass.logger.WriteEntry("wsMeldavel", "ket Caught Exception " + e.Message + " " + e.StackTrace + " " + e.Data + e.Source, EventLogEntryType.Error, LogWriter.addinEventIds.WSTEPError);
            }

            return null;

        }


        /// <summary>
        /// Callers of this operation always get NotSupportedException.
        /// </summary>
        void IwsMeldavelWSTEP.SecurityTokenResponse(SecurityTokenResponse request)
        {
            throw new NotSupportedException();
        }

        /// <summary>
        /// Accepts the message and does nothing with it.
        /// </summary>
        void IwsMeldavelWSTEP.SecurityTokenResponse2(SecurityTokenResponse2 request)
        {
        }

        /// <summary>
        /// Returns a newly constructed response and sets none of its members here.
        /// </summary>
        SecurityTokenResponse IwsMeldavelWSTEP.Challenge(SecurityTokenResponse request)
        {
            return new SecurityTokenResponse();
        }

        /// <summary>
        /// Like Challenge, this returns a new object and ignores the request.
        /// </summary>
        SecurityTokenResponse2 IwsMeldavelWSTEP.Challenge2(SecurityTokenResponse request)
        {
            return new SecurityTokenResponse2();

        }
    }
}
