using Microsoft.WindowsAzure.Storage.Table;
using System;
using System.Security.Cryptography.X509Certificates;

namespace IxbeTec
{
    /// <summary>
    /// Revocation-responder signing credential, keyed by authority ID with the CA public key hash
    /// as row key.
    /// </summary>
    public class OCSPTableEntry : TableEntity
    {
        public OCSPTableEntry(string CA_ID, string CAPublicKeyHash)
        {
            this.PartitionKey = CA_ID;
            this.RowKey = CAPublicKeyHash;
        }

        public OCSPTableEntry()
        {
        }

        /// <summary>
        /// CANameHash : the thumbprint of the Name of the CA
        /// (not the ID)
        /// </summary>
        public string CANameHash
        {
            get;
            set;
        }

        /// <summary>
        /// Algo : a tab-delimited string of hash algorithms used.  Can be null
        /// or empty.
        /// </summary>
        public string Algo
        {
            get;
            set;
        }

        public byte[] OCSPCert
        {
            get;
            set;
        }
        public string Password
        {
            get;
            set;
        }
        public byte[] P12
        {
            get;
            set;
        }
        public DateTime ExpiryDate
        {
            get;
            set;
        }
    }
}
