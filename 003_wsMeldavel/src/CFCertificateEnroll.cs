/*
 * Carries one certificate enrollment request and its result as a WCF data contract: the caller's
 * password, profile and key-type flag, the returned P12 and certificate strings, and a message and
 * status code. Only members marked DataMember are serialized, each under the name given.
 */
using System.ServiceModel;
using System.Runtime.Serialization;
using IxbeTec;
using System.Xml.Serialization;

namespace wsMeldavel {
    [DataContract()]
    public class CFCertificateEnroll {
        /// <summary>
        /// Sets every member except MyAuthZ and startTime, which stay null until assigned; the nfo
        /// argument goes to info. DataContractSerializer does not run this constructor when
        /// deserializing, so received objects get no logic placed here.
        /// </summary>
        public CFCertificateEnroll(string myGuid, string nfo, string password, string certProfile, bool ecc, string p12FullChain, string p12EECert, string cert, string cmcResponse, string myMessage, int myStatus) {
            MyGuid = myGuid;
            info = nfo;
            Password = password;
            CertProfile = certProfile;
            ECC = ecc;
            P12FullChain = p12FullChain;
            P12EECert = p12EECert;
            Cert = cert;
            CMCResponse = cmcResponse;
            MyMessage = myMessage;
            MyStatus = myStatus;
        }

        [DataMember(Name = "Password")]
        public string Password { get; set; }

        [DataMember(Name = "CertProfile")]
        public string CertProfile { get; set; }

        [DataMember(Name = "ECC")]
        public bool ECC { get; set; }

        [DataMember(Name = "P12FullChain")]
        public string P12FullChain { get; set; }

        [DataMember(Name = "P12EECert")]
        public string P12EECert { get; set; }

        [DataMember(Name = "Cert")]
        public string Cert { get; set; }

        [DataMember(Name = "CMCResponse")]
        public string CMCResponse { get; set; }

        [DataMember(Name = "MyMessage")]
        public string MyMessage { get; set; }

        [DataMember(Name = "MyStatus")]
        public int MyStatus { get; set; }

        [DataMember(Name = "MyGuid")]
        public string MyGuid { get; set; }

        /// <summary>
        /// The constructor never sets this, so unless it is assigned afterwards it is serialized as
        /// null.
        /// </summary>
        [DataMember(Name = "MyAuthZ")]
        public AuthZClass MyAuthZ { get; set; }
        
        [DataMember(Name = "info")]
        public string info { get; set; }

        [DataMember(Name = "startTime")]
        public string startTime { get; set; }
    }
}
