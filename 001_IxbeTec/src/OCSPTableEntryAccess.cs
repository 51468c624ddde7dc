/*
 * Stores OCSP signing material per CA in the OCSP table, keyed by CA ID and CA public-key hash. On
 * write the password goes through P12Utils.ManglePassword keyed by the RowKey, and on read it goes
 * back through the same call. Lookups go by CA ID, or by the CN of a CA certificate when the ID is
 * unknown. A scan of every shard lists the CA IDs that have rows.
 */
using Microsoft.WindowsAzure.Storage.Table;
using System;
using System.Collections.Generic;
using System.Security.Cryptography.X509Certificates;

namespace IxbeTec
{
    public class OCSPTableEntryAccess
    {
        public const string OCSPTableName = "OCSP";

        // Use the CN of the CA Cert instead of the ID because we don't always know
        // the ID.
        public static OCSPTableEntry ReadOCSPTableEntry(Org.BouncyCastle.X509.X509Certificate CACert)
        {
            string CN = null;
            // If the subject has several CN values, the last one wins. With no CN, null is passed
            // on as the CA ID.
            foreach(object RDN in CACert.SubjectDN.GetValueList(Org.BouncyCastle.Asn1.X509.X509Name.CN))
            {
                CN = RDN.ToString();
            }
            return ReadOCSPTableEntry(CN);
        }

        public static OCSPTableEntry ReadOCSPTableEntry(string CA_ID)
        {
            CloudTable table = CDTableHandles.GetTable(OCSPTableName, CA_ID);
            TableQuery<OCSPTableEntry> tq = new TableQuery<OCSPTableEntry>().Where(
                TableQuery.GenerateFilterCondition("PartitionKey", "eq", CA_ID));
            // Only the first row of the CA partition is returned, even if the CA has rows for
            // several public-key hashes.
            foreach (OCSPTableEntry oc in table.ExecuteQuery(tq))
            {
                oc.Password = P12Utils.ManglePassword(oc.Password, oc.RowKey, false);
                return oc;
            }
            return null;
        }

        public static List<string> ReadOCSPTableEntryIDs()
        {
            List<string> ret = new List<string>();
            for (int ii = 0; ii < CDTableHandles. DatabaseShardCount; ii++)
            {
                CloudTable table = CDTableHandles.GetTable(OCSPTableName, ii);
                TableQuery<OCSPTableEntry> tq = new TableQuery<OCSPTableEntry>();
                foreach (OCSPTableEntry ote in table.ExecuteQuery(tq))
                {
                    // A CA with rows for several public-key hashes appears once per row.
                    ret.Add(ote.PartitionKey);
                }
            }
            return ret;
        }

        public static void CreateUpdateOCSPTableEntry(byte[] oCSPCert, string caid, string algo, string CANameHash, string CAPublicKeyHash, string pswd, byte[] p12, DateTime expiryDate)
        {
            CloudTable table = CDTableHandles.GetTable(OCSPTableName, caid);
            OCSPTableEntry ote = new OCSPTableEntry(caid, CAPublicKeyHash);
            ote.OCSPCert = oCSPCert;
            ote.CANameHash = CANameHash;
            ote.Algo = algo;
            ote.P12 = p12;
            ote.Password = pswd;
            ote.ExpiryDate = expiryDate;
            // This must follow the constructor, because the RowKey it sets is the mangling key
            // that reads reuse.
            ote.Password = P12Utils.ManglePassword(ote.Password, ote.RowKey, true);
            TableOperation to = TableOperation.InsertOrReplace(
                ote);
            table.Execute(to);
        }
    }
}
