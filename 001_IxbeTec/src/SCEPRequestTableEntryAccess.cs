/*
 * Looks up and writes pending SCEP requests in the SCEPRequest table of the CA's shard. The
 * password is stored as given, not mangled.
 */
using Microsoft.WindowsAzure.Storage.Table;
using System;
using System.Security.Cryptography.X509Certificates;


namespace IxbeTec
{
    public class SCEPRequestTableEntryAccess
    {
        public const string SCEPRequestTableName = "SCEPRequest";
       
        public static SCEPRequestTableEntry ReadSCEPRequestTableEntry(string CAName, string Transaction)
        {
            CloudTable table = CDTableHandles.GetTable(SCEPRequestTableName, CAName);
            // Filtering on both keys makes this a point lookup: it returns the single row, or null
            // for an unknown transaction.
            TableQuery<SCEPRequestTableEntry> tq = new TableQuery<SCEPRequestTableEntry>().Where(
                TableQuery.CombineFilters(
                    TableQuery.GenerateFilterCondition("PartitionKey", "eq", CAName),
               "and",
                TableQuery.GenerateFilterCondition("RowKey", "eq", Transaction)));
            foreach (SCEPRequestTableEntry oc in table.ExecuteQuery(tq))
            {
                return oc;
            }
            return null;
        }

        public static void CreateUpdateSCEPTableEntry(string CAName, string Transaction, string pswd, string Guid, string subject)
        {
            CloudTable table = CDTableHandles.GetTable(SCEPRequestTableName, CAName);
            // Rewriting a transaction replaces the whole row. Because the constructor runs again,
            // the one-hour expiry restarts.
            TableOperation to = TableOperation.InsertOrReplace(
                new SCEPRequestTableEntry(CAName, Transaction,pswd,Guid, subject));
            table.Execute(to);
        }

    }
}
