namespace IxbeTec
{
    /// <summary>
    /// An object identifier as the OID table stores it; the groups are the MS-XCEP OID groups.
    /// </summary>
    public class CFOID
    {
        public enum CFOidGroup
        {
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

        public CFOID(string oid, string name, string description, CFOidGroup group)
        {
            OID = oid;
            Name = name;
            Description = description;
            OidGroup = (int)group;
        }

        public string OID { get; set; }
        public string Name { get; set; }
        public string Description { get; set; }
        public int OidGroup { get; set; }
    }
}
