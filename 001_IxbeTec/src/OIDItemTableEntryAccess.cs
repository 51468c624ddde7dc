/*
 * Reads and writes OID definitions in the OID table, which always lives in shard 0. The first read
 * loads the whole table into a static list, and later reads return that list as it is. Writes go
 * straight to the table and do not update the list.
 */
using Microsoft.WindowsAzure.Storage.Table;
using System.Security;
using System.Collections.Generic;
using IxbeTec;

namespace IxbeTec
{
    public class OIDItemTableEntryAccess
    {
        public const string OIDTableName = "OID";
        private static List<OIDTableEntry> OIDs;
        public static List<OIDTableEntry> ReadOIDTableEntries()
        {
            // The table handle is fetched on every call, even when the cached list is returned.
            CloudTable table = CDTableHandles.GetTable(OIDTableName, 0);
            // Loaded once per process; later writes are not reflected. The list is filled before
            // it is shared, so concurrent first calls each get a whole list.
            List<OIDTableEntry> oids = OIDs;
            if (oids == null)
            {
                oids = new List<OIDTableEntry>();
                TableQuery<OIDTableEntry> tq = new TableQuery<OIDTableEntry>();
                foreach (OIDTableEntry oc in table.ExecuteQuery(tq))
                {
                    oids.Add(oc);
                }
                OIDs = oids;
            }
            return oids;
        }

        public static void CreateOIDTableEntry(string oid, string name,CFOID.CFOidGroup oidgroup, string description)
        {
            CloudTable table = CDTableHandles.GetTable(OIDTableName, 0);
            TableOperation to = TableOperation.InsertOrReplace(
                new OIDTableEntry(oid, name,(int)oidgroup, description));
            table.Execute(to);
        }

        public static void CreateOIDTableEntry(CFOID oid)
        {
            // OidGroup is cast to the enum only to match the other overload, which stores it as an
            // int again.
            CreateOIDTableEntry(oid.OID, oid.Name, (CFOID.CFOidGroup)oid.OidGroup, oid.Description);
        }
    }
}
