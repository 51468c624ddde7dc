using System;
using System.ServiceModel;
using System.Runtime.Serialization;
using IxbeTec;
using System.Xml.Serialization;


namespace wsMeldavel {
    /// <summary>
    /// No member has DataMember, so under an explicit DataContract none of these properties is
    /// serialized.
    /// </summary>
    [DataContract()]
    public class CFTableEntry {

        public string Action { get; set; }
        public string TableName { get; set; }
        public string OrigPartitionKey { get; set; }
        public string OrigRowKey { get; set; }
        public string Info { get; set; }
        public long RunTime { get; set; }
        public string PartitionKey { get; set; }
        public string RowKey { get; set; }
        /// <summary>
        /// Timestamp is a DateTimeOffset here but a string in CertificateProfileTableEntry.
        /// </summary>
        public DateTimeOffset Timestamp { get; set; }
        public string ETag { get; set; }
    }
}
