/*
 * Table row for a CA's SCEP signing material, one per template. The CA name is the PartitionKey
 * and the template name is the RowKey. Password holds the mangled form produced by
 * SCEPTableEntryAccess, not the plain password.
 */
using Microsoft.WindowsAzure.Storage.Table;
using System;
using System.Security.Cryptography.X509Certificates;

namespace IxbeTec
{
    public class SCEPTableEntry : TableEntity
    {
        public SCEPTableEntry(string CAName, string TemplateName)
        {
            this.PartitionKey = CAName;
            this.RowKey = TemplateName;
        }

        public SCEPTableEntry()
        {
        }

        public byte[] SCEPCert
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
