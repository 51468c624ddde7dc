/*
 * Data contract for one certificate profile row: subject-name rules, lifetime and expiry days, key
 * usage, OID and extension strings, revocation, archiving and publishing flags, and the enroll and
 * approve groups. It also carries the same action, table, key, run-time and ETag fields as
 * CFTableEntry. SubjectNameContents is a bit set whose flags are the constants of the nested
 * class.
 */
using System;
using System.ServiceModel;
using System.Runtime.Serialization;
using IxbeTec;
using System.Xml.Serialization;

namespace wsMeldavel {
    [DataContract()]
    public class CertificateProfileTableEntry {

        /// <summary>
        /// The bits of SubjectNameContents: the names the subject of a certificate carries.
        /// </summary>
        public class subjectNameContentsValues {
            /// <summary>
            /// Each value is a distinct power of two, so flags combine by OR and are tested by AND:
            /// mail plus dns gives 3, uri plus upn gives 24.
            /// </summary>
            public const int mail = 1;
            public const int dns = 2;
            public const int ipAddress = 4;
            public const int uri = 8;
            public const int upn = 16;
        }

        [DataMember(Name = "Description")]
        public string Description { get; set; }

        [DataMember(Name = "IsCA")]
        public bool IsCA { get; set; }

        /// <summary>
        /// Holds an OR of subjectNameContentsValues constants; test one name type with
        /// (SubjectNameContents &amp; subjectNameContentsValues.dns) != 0. Zero means no name type
        /// is set.
        /// </summary>
        [DataMember(Name = "SubjectNameContents")]
        public int SubjectNameContents { get; set; }

        [DataMember(Name = "CertificateLifeDays")]
        public int CertificateLifeDays { get; set; }

        [DataMember(Name = "CertificateExpiryDays")]
        public int CertificateExpiryDays { get; set; }

        [DataMember(Name = "KeyUsage")]
        public int KeyUsage { get; set; }

        [DataMember(Name = "EKUOIDs")]
        public string EKUOIDs { get; set; }

        [DataMember(Name = "Extensions")]
        public string Extensions { get; set; }

        [DataMember(Name = "PolicyOIDs")]
        public string PolicyOIDs { get; set; }

        [DataMember(Name = "IncludeRevocationInfo")]
        public bool IncludeRevocationInfo { get; set; }

        [DataMember(Name = "ArchiveKey")]
        public bool ArchiveKey { get; set; }

        [DataMember(Name = "PublishEncryptionCert")]
        public bool PublishEncryptionCert { get; set; }

        [DataMember(Name = "EnrollGroup")]
        public string EnrollGroup { get; set; }

        [DataMember(Name = "ApproveGroup")]
        public string ApproveGroup { get; set; }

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
        /// A string here, unlike the DateTimeOffset Timestamp of CFTableEntry, so the serializer
        /// applies no date format to it.
        /// </summary>
        [DataMember(Name = "Timestamp")]
        public string Timestamp { get; set; }

        [DataMember(Name = "ETag")]
        public string ETag { get; set; }
    }
}
