/*
 * Table row for a pending SCEP request, keyed by CA name and transaction ID. It holds the
 * request's password, a GUID and the subject.
 */
using Microsoft.WindowsAzure.Storage.Table;
using System;
using System.Security.Cryptography.X509Certificates;

namespace IxbeTec
{
    public class SCEPRequestTableEntry : TableEntity
    {
        public SCEPRequestTableEntry(string CAName, string transaction, string password, string guid, string subject)
        {
            this.PartitionKey = CAName;
            this.RowKey = transaction;
            this.Password = password;
            this.Guid = guid;
            this.Subject = subject;
            // DateTime.Now is local time, so the expiry is one hour after creation in the server's
            // time zone. The empty constructor leaves the expiry to be filled from storage.
            ExpiryDate = DateTime.Now + TimeSpan.FromHours(1);
        }

        public SCEPRequestTableEntry()
        {
        }

        public string Password
        {
            get;
            set;
        }
        public string Guid
        {
            get;
            set;
        }
        public string Subject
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
