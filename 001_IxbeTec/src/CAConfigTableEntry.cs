/*
 * Describes one CA's settings row for Azure table storage. The CA ID is both the PartitionKey and
 * the RowKey, so each CA has one row. The row holds the identity-provider choice as an int, two
 * user-permission flags and a description.
 */
using Microsoft.WindowsAzure.Storage.Table;
using System.Security.Cryptography.X509Certificates;

namespace IxbeTec
{
    public class CAConfigTableEntry : TableEntity
    {
        public CAConfigTableEntry(string CA_ID, MeldavelCAEnums.IDProviders idproviders, bool allowUserRevoke, bool allowUserKeyDelete, string description = "")
        {
            this.PartitionKey = CA_ID;
            this.RowKey = CA_ID;
            // Stored as an int because the table stores no enum types; cast back to
            // MeldavelCAEnums.IDProviders when read.
            idProviders = (int)idproviders;
            AllowUserRevoke = allowUserRevoke;
            AllowUserKeyDelete = allowUserKeyDelete;
            Description = description;
        }

        /// <summary>
        /// The table client needs this constructor: it creates an empty entity and then fills the
        /// properties from the stored row.
        /// </summary>
        public CAConfigTableEntry()
        {
        }
        public int idProviders
        {
            get;
            set;
        }
        public bool AllowUserRevoke
        {
            get;
            set;
        }
        public bool AllowUserKeyDelete
        {
            get;
            set;
        }
        public string Description
        {
            get;
            set;
        }
    }
}
