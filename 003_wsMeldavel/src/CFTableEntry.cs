/*
 * Data contract for a table row: partition and row keys, timestamp and ETag, plus the action,
 * table name, original keys, info text and run time that go with it. Each member is serialized
 * under its own property name.
 */
using System;
using System.ServiceModel;
using System.Runtime.Serialization;
using IxbeTec;
using System.Xml.Serialization;


namespace wsMeldavel {
    [DataContract()]
    public class CFTableEntry {

        [DataMember(Name = "Action")]
        public string Action { get; set; }
        [DataMember(Name = "TableName")]
        public string TableName { get; set; }
        [DataMember(Name = "OrigPartitionKey")]
        public string OrigPartitionKey { get; set; }
        [DataMember(Name = "OrigRowKey")]
        public string OrigRowKey { get; set; }
        [DataMember(Name = "Info")]
        public string Info { get; set; }
        [DataMember(Name = "RunTime")]
        public long RunTime { get; set; }
        [DataMember(Name = "PartitionKey")]
        public string PartitionKey { get; set; }
        [DataMember(Name = "RowKey")]
        public string RowKey { get; set; }
        /// <summary>
        /// Typed as DateTimeOffset here, while CertificateProfileTableEntry carries Timestamp as a
        /// string, so the two contracts serialize it differently.
        /// </summary>
        [DataMember(Name = "Timestamp")]
        public DateTimeOffset Timestamp { get; set; }
        [DataMember(Name = "ETag")]
        public string ETag { get; set; }
    }
}
