/*
 * Describes one object identifier with a display name, a description and the group it belongs to,
 * serialized as a WCF data contract.
 */
using System.ServiceModel;
using System.Runtime.Serialization;

namespace wsMeldavel {
    [DataContract()]
    public class CFOID {

        /// <summary>
        /// Numbering starts at 1, so the default value 0 matches no named group and an unset
        /// oidGroup reads as undefined.
        /// </summary>
        public enum OidGroup {
            HashAlgo = 1,
            EncryptionAlgo = 2,
            PublicKey = 3,
            SigningAlgo = 4,
            RDN = 5,
            Extension = 6,
            EKU = 7,
            Policy = 8,
            EnrolmentObject = 9,
        };

        public CFOID(string oid, string name, string description, OidGroup group) {
            OID = oid;
            Name = name;
            Description = description;
            oidGroup = group;
        }
        [DataMember(Name = "OID")]
        public string OID {get;set;}

        [DataMember(Name = "Name")]
        public string Name {get;set;}

        [DataMember(Name = "Description")]
        public string Description {get;set;}

        /// <summary>
        /// Serialized under the name OidGroup, not under the property name oidGroup.
        /// </summary>
        [DataMember(Name = "OidGroup")]
        public OidGroup oidGroup {get;set;}
   }

}
