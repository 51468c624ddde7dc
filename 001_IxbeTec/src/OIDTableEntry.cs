/*
 * Table row for one OID. The OID string is the PartitionKey and its name is the RowKey, so one OID
 * stored under two names gives two rows. The group is kept as an int.
 */
using Microsoft.WindowsAzure.Storage.Table;

namespace IxbeTec
{
    public class OIDTableEntry : TableEntity
    {
        public OIDTableEntry(string oid, string name, int oidgroup, string description)
        {
            this.PartitionKey = oid;
            this.RowKey = name;
            OidGroup = oidgroup;
            Description = description;
        }

        public OIDTableEntry()
        {
        }
        public int OidGroup
        {
            get;set;
        }
        public string Description
        {
            get;
            set;
        }

    }
}
