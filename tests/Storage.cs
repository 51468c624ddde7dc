/*
 * Creates the tables the tests use, once per test run, and gives the tests a way to write a row
 * straight into a table shard. The tables are grouped by the storage name passed to
 * CDTableHandles.InitTable. A lock and a flag mean that every test instance can call Init while
 * the tables are opened only the first time. Put depends on Init having run first, because it
 * fetches its handle from CDTableHandles.
 */
using IxbeTec;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Security.Tests
{
    /// <summary>
    /// Opens every table the tests use, as the back end's start would, against Azurite.
    /// </summary>
    static class Storage
    {
        /// <summary>
        /// Lock object that keeps two tests from opening tables at the same moment.
        /// </summary>
        static readonly object Gate = new object();
        /// <summary>
        /// Becomes true only after all three loops finish. If an InitTable call throws, the flag
        /// stays false and the next Init tries again.
        /// </summary>
        static bool done;

        public static void Init()
        {
            lock (Gate)
            {
                if (done)
                    return;
                foreach (string t in new[] { CertificateProfileTableEntryAccess.CertificateProfilesTableName, OIDItemTableEntryAccess.OIDTableName, FAQItemTableEntryAccess.FAQItemsName })
                    CDTableHandles.InitTable(t, "GlobalStorage", true, false);
                foreach (string t in new[] { IssuedCertificateTableEntryAccess.IssuedCertificatesTableName, CARevocationTableEntryAccess.CARevocationTableName,
                    CertificateRevocationTableEntryAccess.CertificateRevocationTableName, OCSPTableEntryAccess.OCSPTableName, SCEPTableEntryAccess.SCEPTableName,
                    SCEPRequestTableEntryAccess.SCEPRequestTableName, CAConfigTableEntryAccess.CAConfigTableName })
                    CDTableHandles.InitTable(t, "CAStorage", true, false);
                foreach (string t in new[] { UserCertLookupTableEntryAccess.UserCertLookupName, ContactCertLookupTableEntryAccess.ContactCertLookupName,
                    PKIMessageResponseTableAccess.PKIMessageResponseTableName, DownloadAuditTableEntryAccess.DownloadAuditName })
                    CDTableHandles.InitTable(t, "WebStorage", true, false);
                done = true;
            }
        }

        /// <summary>
        /// Looks up the handle for this table and shard, then does an insert-or-replace, so a row
        /// with the same keys is overwritten rather than rejected.
        /// </summary>
        public static void Put(string table, Microsoft.WindowsAzure.Storage.Table.ITableEntity row, string shard)
        {
            CDTableHandles.GetTable(table, shard).Execute(Microsoft.WindowsAzure.Storage.Table.TableOperation.InsertOrReplace(row));
        }
    }
}
