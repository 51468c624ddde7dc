namespace wsMeldavel.XCEP
{
    using System.ServiceModel;

    [ServiceContract]
    public class MyEnums
    {
        // Enums
        public enum clientAuthenticationValues
        {
            /// <summary>
            /// The values are single bits, so they can be combined as flags.
            /// </summary>
            AnonymousAuthentication = 1,
            TransportKerberosAuthentication = 2,
            MessageUsernameandPasswordAuthentication = 4,
            MessageX509CertificateAuthentication = 8,
        }

        // Enums
        public enum privateKeyFlagValues
        {
            /// <summary>
            /// Flag bits; 2, 4 and 8 are left unused.
            /// </summary>
            None = 0,
            ArchivePrivateKey = 1,    // set to archive private key with CA archive key
            AllowPrivateKeyExport = 16,    // set to allow private key to be exported
            ProtectPrivateKey = 32,
        }
    }
}
