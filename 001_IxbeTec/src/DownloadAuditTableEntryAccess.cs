/*
 * Keeps a download audit trail in the DownloadAudit table, with rows partitioned by certificate
 * serial. Each method resolves a CA from the end-entity ID to choose the table shard, so all three
 * need the same end-entity ID form to reach the same shard. Reads and deletes query the whole
 * serial partition, then keep only rows whose EndEntityId matches.
 */
using Microsoft.WindowsAzure.Storage.Table;
using System;
using System.Collections.Generic;
using System.Security.Cryptography.X509Certificates;

namespace IxbeTec
{
    public class DownloadAuditTableEntryAccess
    {
        public const string DownloadAuditName = "DownloadAudit";

        public static List<DownloadAuditTableEntry> ReadDownloadAuditTableEntries(string serial, string endentity)
        {
            // The second name split from the end-entity ID is resolved to the CA name that selects
            // the shard.
            string caid = CDTableHandles.GetCAName(CDTableHandles.GetIDNames(endentity)[1], false);
            CloudTable table = CDTableHandles.GetTable(DownloadAuditName, caid);
            TableQuery<DownloadAuditTableEntry> tq = new TableQuery<DownloadAuditTableEntry>().Where(
                TableQuery.GenerateFilterCondition("PartitionKey", "eq", serial));
            List<DownloadAuditTableEntry> download = new List<DownloadAuditTableEntry>();
            foreach (DownloadAuditTableEntry dae in table.ExecuteQuery(tq))
            {
                // The end-entity filter runs here on the client, not in the query. A row with a
                // null EndEntityId throws here.
                if (dae.EndEntityId.CompareTo(endentity) == 0)
                {
                    download.Add(dae);
                }
            }
            // The order comes from DownloadAuditTableEntry's own comparison.
            download.Sort();
            return download;
        }

        public static void CreateDownloadAuditTableEntry(string serial, string guid, string endEntityID, string agentID, string action, string client_info)
        {
            string caid = CDTableHandles.GetCAName(CDTableHandles.GetIDNames(endEntityID)[1], false);
            CloudTable table = CDTableHandles.GetTable(DownloadAuditName, caid);
            // InsertOrReplace overwrites a row with the same keys instead of failing.
            TableOperation to = TableOperation.InsertOrReplace(
                new DownloadAuditTableEntry(serial, guid, endEntityID, agentID, action, client_info));
            table.Execute(to);
        }

        public static void DeleteDownloadAuditTableEntry(string serial, string endEntityID)
        {
            string caid = CDTableHandles.GetCAName(CDTableHandles.GetIDNames(endEntityID)[1], false);
            CloudTable table = CDTableHandles.GetTable(DownloadAuditName, caid);
            TableQuery<DownloadAuditTableEntry> tq = new TableQuery<DownloadAuditTableEntry>().Where(
                TableQuery.GenerateFilterCondition("PartitionKey", "eq", serial));
            foreach (DownloadAuditTableEntry dae in table.ExecuteQuery(tq))
            {
                if (dae != null && endEntityID.CompareTo(dae.EndEntityId) == 0)
                {
                    // Each match is deleted in a separate request. The delete carries the ETag
                    // read by the query, so it fails if the row changed in between.
                    TableOperation to = TableOperation.Delete(dae);
                    table.Execute(to);
                }
            }
        }
    }
}
