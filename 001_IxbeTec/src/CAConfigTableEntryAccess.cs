/*
 * Reads a CA's settings row from the CAConfig table in the shard that CDTableHandles picks for
 * that CA, and returns null when the CA has no row.
 */
using Microsoft.WindowsAzure.Storage.Table;
using System.Security.Cryptography.X509Certificates;

namespace IxbeTec
{
    public class CAConfigTableEntryAccess
    {
        public const string CAConfigTableName = "CAConfig";
        public static CAConfigTableEntry ReadCAConfigTableEntry(string CA_ID)
        {
            CloudTable table = CDTableHandles.GetTable(CAConfigTableName, CA_ID);
            TableQuery<CAConfigTableEntry> tq = new TableQuery<CAConfigTableEntry>().Where(
                TableQuery.GenerateFilterCondition("PartitionKey", "eq", CA_ID));
            // Rows written through the entry's constructor have one key pair per CA, so the first
            // match is the CA's row.
            foreach (CAConfigTableEntry oc in table.ExecuteQuery(tq))
            {
                return oc;
            }
            return null;
        }
    }
}
