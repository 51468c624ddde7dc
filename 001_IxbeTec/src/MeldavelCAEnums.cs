namespace IxbeTec
{
    /// <summary>
    /// Enumerations and CA names shared by the CA back end's roles.
    /// </summary>
    public class MeldavelCAEnums
    {
        /// <summary>
        /// Permission bits of a caller; AuthZClass.IsAuthorised masks Deny off before it looks at
        /// the WebAPIAuthZBlock table, so a Deny cell grants nothing.
        /// </summary>
        [System.Flags]
        public enum CAPermissions
        {
            None = 0,
            ViewCA = 0x1,
            ManageCertificates = 0x2,
            AdminCA = 0x4,
            RestoreKeys = 0x8,
            ContactCert = 0x10,
            OnBehalf = 0x20,
            System = 0x40,
            Deny = 0x10000
        }

        /// <summary>
        /// Rows of AuthZClass.WebAPIAuthZBlock.
        /// </summary>
        public enum CAWebAPIs
        {
            IssuedCertificates = 0,
            CertificateProfiles = 1,
            CAConfig = 2,
            CARevocation = 3,
            ArchivedKeys = 4
        }

        /// <summary>
        /// Columns of AuthZClass.WebAPIAuthZBlock.
        /// </summary>
        public enum WebAPIVerbs
        {
            Read = 0,
            Create = 1,
            Update = 2,
            Delete = 3
        }

        /// <summary>
        /// Identity providers a CA accepts; CAConfigTableEntry stores the value as an int.
        /// </summary>
        [System.Flags]
        public enum IDProviders
        {
            None = 0,
            AzureAD = 0x1,
            MicrosoftAccount = 0x2,
            Google = 0x4
        }

        public enum CATier
        {
            RootCA = 0,
            IntermediateCA = 1,
            IssuingCA = 2
        }

        /// <summary>
        /// RFC 5280 CRLReason codes; OCSP hands the stored int to RevokedStatus as it is.
        /// </summary>
        public enum RevocationReason
        {
            unspecified = 0,
            keyCompromise = 1,
            cACompromise = 2,
            affiliationChanged = 3,
            superseded = 4,
            cessationOfOperation = 5,
            certificateHold = 6,
            removeFromCRL = 8,
            privilegeWithdrawn = 9,
            aACompromise = 10
        }

        // CA name prefixes, followed by the domain; the key words stand between spaces so that
        // CDTableHandles.GetShardID puts the RSA and ECC CAs of a domain in one shard.
        public const string RSA_SuffixCA = "Meldavel RSA CA ";
        public const string ECC_SuffixCA = "Meldavel ECC CA ";
        public const string RSA_AnonIOTRootCA = "Meldavel RSA Anonymous IoT Root CA";
    }
}
