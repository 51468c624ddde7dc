/*
 * Maps logical table names to sharded Azure Table storage handles and defines the entities and
 * read helpers stored in those tables. At startup, InitTable runs once per table: it reads the
 * shard count and cloud mode on the first call, resolves the zone's storage name, and builds one
 * settings object per shard. In cloud mode it fetches account keys or SAS tokens from Key Vault
 * using a cached client-credential token. Readers then call GetTable with a shard string, and
 * GetShardID hashes a CA name, or an ID's domain mapped to its CA name, into a cached shard
 * number. Table handles, secrets and shard numbers live in static dictionaries shared by all
 * callers.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Threading.Tasks;
using Microsoft.WindowsAzure;
using Microsoft.WindowsAzure.Storage; // Namespace for CloudStorageAccount

using Microsoft.WindowsAzure.Storage.Table; // Namespace for Table storage types

using Microsoft.Azure.KeyVault;
using Microsoft.Azure.KeyVault.Models;
using Microsoft.WindowsAzure.Storage.Auth;
using System.Net.Http;

using Microsoft.IdentityModel.Clients.ActiveDirectory;

using Org.BouncyCastle.Crypto.Digests;



namespace IxbeTec
{

    /// <summary>
    /// Holds the connection details for one shard of one table. With init set, the table is opened
    /// (and created if needed) in the constructor; otherwise GetTable opens it on first use.
    /// </summary>
    public class CDTableStorageSettings
    {
        public CloudStorageAccount StorageAccount;
        public string storageaccountstr;
        public CloudTableClient TableClient;
        public readonly string TableName;
        public CloudTable Table;
        public bool IsSAS;
        public string SASToken;
        public bool DoInit;

        public CDTableStorageSettings(string storageaccount, string sasToken, string tablename, bool init, bool sas)
        {
            IsSAS = sas;
            DoInit = init;
            storageaccountstr = storageaccount;
            SASToken = sasToken;
            TableName = tablename;
            if (DoInit) // should always run for the initial creation
                OpenTable();
        }
        public void OpenTable()
        {
            // With a SAS token, storageaccountstr holds a bare account name and HTTPS endpoints
            // are used. Otherwise it must be a full connection string for Parse.
            if (IsSAS && SASToken != null)
            {
                StorageCredentials storageCredentials = new StorageCredentials(SASToken);
                StorageAccount = new CloudStorageAccount(storageCredentials, storageaccountstr, null, true);
            }
            else
            {
                StorageAccount = CloudStorageAccount.Parse(storageaccountstr);
            }
            TableClient = StorageAccount.CreateCloudTableClient();
            Table = TableClient.GetTableReference(TableName);
            // Creation is attempted only for settings built with init set, so other callers just
            // take a reference to the table.
            if (DoInit)
                Table.CreateIfNotExists();
        }
    }

    public class CDTableHandles
    {
        public static CloudStorageAccount storageAccount = null;
        public static CloudTableClient tableClient = null;
        /// <summary>
        /// Default shard count; InitConfig replaces it with a positive DatabaseShardCount setting.
        /// A missing setting converts to 0, which keeps 64.
        /// </summary>
        public static int DatabaseShardCount = 64;
        public static bool isCloud = false;
        /// <summary>
        /// Caches shard numbers by normalised name, so each name is hashed once per process.
        /// </summary>
        public static Dictionary<string, int> ShardIDs = new Dictionary<string, int>();

        /// <summary>
        /// Table name mapped to one settings object per shard. GetTable throws for a name that
        /// InitTable has not registered.
        /// </summary>
        private static Dictionary<string, CDTableStorageSettings[]> MyTables = new Dictionary<string, CDTableStorageSettings[]>();
        private static Dictionary<string, string> zoneNameDictionary = new Dictionary<string, string>();
        private static Dictionary<string, string> mySecrets = new Dictionary<string, string>();

        /// <summary>
        /// A single token is cached for ten minutes, whatever authority or resource later asks for
        /// one.
        /// </summary>
        private static AuthenticationResult cachedAuthN = null;
        private static DateTime CachedAuthNTime = DateTime.MinValue;

        private static KeyVaultClient kv = null;
        private static string kvId = null;
        private static Boolean InitConfigDone = false;

        public static CloudTable GetTable(string TableName, int shard = 0)
        {
            // The shard number must lie within the array built by InitTable; a one-shard table
            // accepts only 0.
            CDTableStorageSettings[] myshards = MyTables[TableName];
            if (myshards[shard].Table == null)
                myshards[shard].OpenTable();
            return myshards[shard].Table;
        }

        public static CloudTable GetTable(string TableName, string shardstr)
        {
            int shard = 0;
            // Single-shard tables, and null or empty shard strings, always use shard 0 without
            // hashing.
            if (MyTables[TableName].Length > 1 && shardstr != null && shardstr.Length > 0)
                shard = GetShardID(shardstr);
            return GetTable(TableName, shard);
        }

        /// <summary>
        /// Passed to KeyVaultClient as its authentication callback. It returns the cached token
        /// while that token is under ten minutes old; otherwise it requests a new one with the
        /// ClientId and ClientSecret settings.
        /// </summary>
        public async static Task<string> GetToken(string authority, string resource, string scope)
        {
            if (cachedAuthN != null && CachedAuthNTime + TimeSpan.FromMinutes(10) > DateTime.Now)
                return cachedAuthN.AccessToken;

            var context = new AuthenticationContext(authority);

            //Config for OAuth client credentials 

            ClientCredential clientCred = new ClientCredential(CloudConfigurationManager.GetSetting("ClientId"), CloudConfigurationManager.GetSetting("ClientSecret"));

            AuthenticationResult result = await context.AcquireTokenAsync(resource, clientCred);

            if (result == null)
                throw new InvalidOperationException("Failed to obtain the JWT token");
            cachedAuthN = result;
            CachedAuthNTime = DateTime.Now;
            return result.AccessToken;
        }

        /// <summary>
        /// Returns a Key Vault secret value, caching each one that is read successfully. The secret
        /// identifier is the KVID setting with the name appended directly. On any exception the
        /// result is null and nothing is cached, so a later call tries again.
        /// </summary>
        public async static Task<string> getSecret(string secName)
        {
            if (mySecrets.ContainsKey(secName))
                return mySecrets[secName];

            if (kv == null)
                kv = new KeyVaultClient(CDTableHandles.GetToken);
            if (kvId == null)
                kvId = CloudConfigurationManager.GetSetting("KVID");

            string ret = null;
            try
            {
                var rrr = await kv.GetSecretAsync(kvId + secName);
                ret = rrr.Value;
                mySecrets[secName] = ret;
            }
            catch (Exception e)
            {
                string message = e.Message;
            }
            return ret;
        }
        /// <summary>
        /// Shard count and cloud mode are read only on the first call. Each zone's storage name is
        /// read from the setting named after the zone, the first time that zone is seen.
        /// </summary>
        public static void InitConfig(string zone)
        {
            if (!InitConfigDone)
            {
                string shardNumberStr = CloudConfigurationManager.GetSetting("DatabaseShardCount");
                int ShardNumber = Convert.ToInt32(shardNumberStr);
                if (ShardNumber > 0)
                    DatabaseShardCount = ShardNumber;
                string isCloudStr = CloudConfigurationManager.GetSetting("IsCloud");
                isCloud = isCloudStr.ToLower() == "true";
                InitConfigDone = true;
            }
            if (!zoneNameDictionary.ContainsKey(zone))
                zoneNameDictionary.Add( zone, CloudConfigurationManager.GetSetting(zone));

        }
        /// <summary>
        /// Registers a table under its zone. GlobalStorage always has one shard; CAStorage and
        /// WebStorage use the configured count, with account-number offsets of 400 and 700; any
        /// other zone uses the count with offset 0.
        /// </summary>
        public static void InitTable(string table, string zone, Boolean init, Boolean sas)
        {
            InitConfig(zone);
            int shardNumber = DatabaseShardCount;
            int offset = 0;
            switch (zone)
            {
                case "GlobalStorage":
                    shardNumber = 1;
                    offset = 0;
                    break;
                case "CAStorage":
                    offset = 400;
                    break;
                case "WebStorage":
                    offset = 700;
                    break;
            }
            MyTables[table] = new CDTableStorageSettings[shardNumber];
            string storageName = zoneNameDictionary[zone];
            for (int i = 0; i < shardNumber; i++)
            {
                // Outside the cloud, every shard points at the local development storage and no
                // secrets are read.
                string connString = "UseDevelopmentStorage=true";
                string sasToken = null;
                if (isCloud)
                {
                    // The account name is the offset plus shard index, then the zone's storage
                    // name, then the shard index. For example, shard 3 of CAStorage with a storage
                    // name of store gives 403store3.
                    string accountName = (offset+i).ToString() + storageName + i.ToString();                    
                    if (sas)
                    {
                        connString = accountName;
                        // In SAS mode the token comes from the secret named after the account and
                        // the table; in key mode the secret named after the account holds the
                        // account key. Both calls block until the secret arrives.
                        sasToken = getSecret(accountName + "-" + table).Result;                        
                    }
                    else
                    {
                        connString = getSecret(accountName).Result;
                        connString = "DefaultEndpointsProtocol=https;AccountName=" + accountName + ";AccountKey=" + connString;
                    }
                }
                CDTableStorageSettings settings = new CDTableStorageSettings(connString, sasToken, table, init, sas);
                MyTables[table][i] = settings;
            }
        }

        /// <summary>
        /// Maps a name to a shard. An ID with '@' after the first character is replaced by its
        /// domain's RSA CA name, so an ID is placed by its CA name. The " rsa " and " ecc " markers
        /// are then removed so both key types share a shard.
        /// </summary>
        public static int GetShardID(string shardStr)
        {
            int index = shardStr.IndexOf('@');
            if (index > 0)
            {
                shardStr = shardStr.Substring(index + 1);
                shardStr = GetCAName(shardStr);
            }
            shardStr = shardStr.ToLower().Replace(" rsa ", " ").Replace(" ecc ", " ");
            if (ShardIDs.ContainsKey(shardStr))
                return ShardIDs[shardStr];
            // Only the first SHA-1 byte (0 to 255) is used. With 64 shards, a first byte of 200
            // gives 200 % 64 = 8, so each shard receives four byte values.
            int shardID = GetStrHash(shardStr)[0] % DatabaseShardCount;
            ShardIDs[shardStr] = shardID;
            return shardID;
        }

        /// <summary>
        /// Returns the 20-byte SHA-1 digest of the string's UTF-8 bytes.
        /// </summary>
        public static byte[] GetStrHash(string str)
        {
            byte[] bytes = Encoding.UTF8.GetBytes(str);
            Sha1Digest digest = new Sha1Digest();
            byte[] resBuf = new byte[digest.GetDigestSize()];
            digest.BlockUpdate(bytes, 0, bytes.Length);
            digest.DoFinal(resBuf, 0);
            return resBuf;
        }

        /// <summary>
        /// Returns the local part and the domain for an ID with exactly one '@'. Otherwise, for an
        /// ID whose first '.' comes after its first character, it returns the unchanged ID and the
        /// text after that dot. Anything else throws.
        /// </summary>
        public static string[] GetIDNames(string endEntityID)
        {
            char[] delimiterChars = { '@' };
            string[] tokens = endEntityID.ToLower().Split(delimiterChars);
            if (tokens.Length != 2)
            {
                int index = endEntityID.IndexOf('.');
                if (index>0)
                {
                    tokens = new string[2];
                    tokens[0] = endEntityID;
                    tokens[1] = endEntityID.Substring(index + 1);
                }
                else
                    throw new Exception("Bad email address or DNS Name " + endEntityID);
                return tokens;
            }
            else
            {
                return tokens;
            }
        }
        /// <summary>
        /// The anonymous domain maps to the anonymous root CA. Any other suffix is appended to the
        /// RSA or ECC CA prefix.
        /// </summary>
        public static string GetCAName(string suffix, bool ecc = false)
        {
            if (AuthZClass.anonIdSuffix == suffix)
                return MeldavelCAEnums.RSA_AnonIOTRootCA;            
            if (!ecc)
                return MeldavelCAEnums.RSA_SuffixCA + suffix;
            else
                return MeldavelCAEnums.ECC_SuffixCA + suffix;
        }
    }

    /// <summary>
    /// One issued certificate, partitioned by CA ID and keyed by serial. The parameterless
    /// constructor lets table queries create entities.
    /// </summary>
    public class IssuedCertificateTableEntry : TableEntity
    {
        public IssuedCertificateTableEntry(string CA_ID, string CertSerial)
        {
            this.PartitionKey = CA_ID;
            this.RowKey = CertSerial;
        }

        public IssuedCertificateTableEntry() { }

        public string CA_AKI { get; set; }
        public string SubjectDN { get; set; }
        public string SubjectSANs { get; set; }
        public string RequesterName { get; set; }

        public string CertificateProfile { get; set; }
        public DateTime EffectiveDate { get; set; }
        public DateTime ExpirationDate { get; set; }
        public bool KeyArchived { get; set; }
        public int PublicKeyLength { get; set; }
        public string PublicKeyAlgorithmParameters { get; set; }
        public string PublicKeyAlgorithm { get; set; }
        public string CertificateHash { get; set; }
        public string Comment { get; set; }
        public Int64 CRLNumber { get; set; }

        public byte[] Certificate { get; set; }
        public byte[] BinaryRequest { get; set; }
        public byte[] BinaryPublicKey { get; set; }
    }

    public class IssuedCertificateTableEntryAccess
    {
        public const string IssuedCertificatesTableName = "IssuedCertificates";
        public static IssuedCertificateTableEntry ReadIssuedCertificateTableEntry(string CA_ID, string serialnumber)
        {

            // The shard is chosen from the CA ID, and the query asks for the exact partition and
            // row. The first match is returned, or null if there is none.
            CloudTable table = CDTableHandles.GetTable( IssuedCertificatesTableName, CA_ID);
            string combinedFilter = TableQuery.CombineFilters(
                                TableQuery.GenerateFilterCondition("PartitionKey", "eq", CA_ID), "and",
                                TableQuery.GenerateFilterCondition("RowKey", "eq", serialnumber));

            TableQuery<IssuedCertificateTableEntry> query =
                    new TableQuery<IssuedCertificateTableEntry>().Where(combinedFilter);

            foreach (IssuedCertificateTableEntry icte in table.ExecuteQuery(query))
                return icte;
            return null;

        }

        /// <summary>
        /// Returns up to displayCount certificates. Without an id, serials are walked in windows
        /// across the key space; with an id, a single query filters on requester. The profile
        /// filter applies in both modes.
        /// </summary>
        public static List<IssuedCertificateTableEntry> ReadBlockIssuedCertificateTableEntry(string CA_ID, string serialnumber, Boolean gt, string profile, string id, uint displayCount=30)
        {
            CloudTable table = CDTableHandles.GetTable(IssuedCertificatesTableName, CA_ID);
            Org.BouncyCastle.Math.BigInteger bmax = new Org.BouncyCastle.Math.BigInteger("7fffffffffffffffffffffffffffffffffff", 16);
            Org.BouncyCastle.Math.BigInteger bnext = bmax;
            Boolean done = false;

            List<IssuedCertificateTableEntry> listEntries = new List<IssuedCertificateTableEntry>();
            Org.BouncyCastle.Math.BigInteger block = null;
            Org.BouncyCastle.Math.BigInteger Divisor = null;
            Int64 totalCount = 0; Int64 msb = 0;
            // Splits the space of serials below bmax into about live/displayCount windows, each
            // expected to hold one page. For example, 300 live certificates with displayCount 30
            // give msb 10, so each window spans bmax/10.
            if (id == null || id.Length == 0)
            {
                CARevocationTableEntry ca = CARevocationTableEntryAccess.ReadCARevocationTableEntry(CA_ID);
                if (ca != null)
                    totalCount = ca.IssuedCertCount - ca.RevokedCertCount;
                if (totalCount <= 0)
                    totalCount = 0;

                msb = totalCount / (Int64)displayCount;
                if (msb > 0)
                {
                    byte[] bbb = new byte[8];
                    // Writes msb into eight big-endian bytes so it can be read as a positive
                    // BigInteger.
                    for (int j=0; j<8; j++)
                    {
                        bbb[7 - j] = (byte)((msb) & 0xff);
                        msb >>= 8;
                    }
                    block = new Org.BouncyCastle.Math.BigInteger(1, bbb);
                    Divisor = bmax.Divide(block);
                }
            }
            
            // Caps the loop at 50 queries before throwing.
            int done_count = 50;
            while (!done)
            {
                if (done_count-- <= 0)
                    throw new Exception("Something went wrong");

                string combinedFilter = TableQuery.GenerateFilterCondition("PartitionKey", "eq", CA_ID);
                if (id == null || id.Length == 0)
                {
                    // Each pass queries RowKey from the current serial (gt or ge, as requested) up
                    // to the serial plus one window, then moves the start to that window's end.
                    // With msb 0, one window covers everything up to bmax.
                    if (serialnumber == null || serialnumber.Length == 0)
                        serialnumber = "0";
                    Org.BouncyCastle.Math.BigInteger bone = new Org.BouncyCastle.Math.BigInteger(serialnumber, 16);
                    if (msb > 0L)
                        bnext = bone.Add(Divisor);
                    else
                        bnext = bmax; // the whole thing
                    string nexth = bnext.ToString(16);

                    string extraFilter1 = TableQuery.GenerateFilterCondition("RowKey", gt ? "gt" : "ge", serialnumber.ToLower());
                    combinedFilter = TableQuery.CombineFilters(combinedFilter,"and", extraFilter1);
                    string extraFilter2 = TableQuery.GenerateFilterCondition("RowKey", "le", nexth.ToLower());                    
                    combinedFilter = TableQuery.CombineFilters(combinedFilter, "and", extraFilter2);
                    serialnumber = nexth;
                }
                else
                {
                    combinedFilter = TableQuery.CombineFilters(combinedFilter, "and", TableQuery.GenerateFilterCondition("RequesterName", "eq", id.ToLower()));
                }
                if (profile != null && profile.Length > 0)
                    combinedFilter = TableQuery.CombineFilters(combinedFilter, "and", TableQuery.GenerateFilterCondition("CertificateProfile", "eq", profile.ToLower()));

                // With an id, a single pass is always enough. In serial mode a window that returns
                // rows keeps the loop going, and the loop stops at the first empty window or when
                // the page is full.
                done = true;
                TableQuery<IssuedCertificateTableEntry> query = new TableQuery<IssuedCertificateTableEntry>().Where(combinedFilter);

                foreach (IssuedCertificateTableEntry icte in table.ExecuteQuery(query))
                {
                    if (id == null || id.Length == 0)
                        done = false; // overwrite
                    listEntries.Add(icte);
                    if (listEntries.Count >= displayCount)
                    {
                        done = true;
                        break;
                    }
                }
                // A pass that reaches bmax with nothing collected yields null instead of an empty
                // list.
                if (bnext.CompareTo(bmax) >= 0 && listEntries.Count == 0)
                    return null;
            }
            return listEntries;
        }
    }

    public class UserCertLookupTableEntry : TableEntity
    {
        /// <summary>
        /// A requester's index row pointing to a certificate's CA and serial, partitioned by
        /// requester.
        /// </summary>
        public UserCertLookupTableEntry(string requestor, string CertSerial, string ca_id, DateTime expiry)
        {
            this.PartitionKey = requestor;
            this.RowKey = CertSerial;
            this.CA_ID = ca_id;
            this.ExpirationDate = expiry;
        }
        public UserCertLookupTableEntry() { }

        public string CA_ID { get; set; }
        public DateTime ExpirationDate { get; set; }
    }

    public class UserCertLookupTableEntryAccess
    {
        public const string UserCertLookupName = "UserCertLookup";
        public static List<UserCertLookupTableEntry> ReadUserCertLookupTableEntries(string requestor)
        {
            // The lookup table is sharded by the CA name of the requester's domain, so a requester
            // without a usable domain makes GetIDNames throw.
            string ca_id = CDTableHandles.GetCAName(CDTableHandles.GetIDNames(requestor)[1]);
            CloudTable table = CDTableHandles.GetTable(UserCertLookupName, ca_id);

            TableQuery<UserCertLookupTableEntry> query = new TableQuery<UserCertLookupTableEntry>().Where(TableQuery.GenerateFilterCondition("PartitionKey", "eq", requestor));
            List<UserCertLookupTableEntry> ret = new List<UserCertLookupTableEntry>();
            foreach (UserCertLookupTableEntry ucle in table.ExecuteQuery(query))
                ret.Add(ucle);
            return ret;
        }
    }
    /// <summary>
    /// Per-CA counters, with partition and row both set to the CA name. The block reader takes
    /// issued minus revoked as the live count.
    /// </summary>
    public class CARevocationTableEntry : TableEntity
    {
        public CARevocationTableEntry(string cAName)
        {
            this.PartitionKey = cAName;
            this.RowKey = cAName;
            this.IssuedCertCount = 0L;
            this.RevokedCertCount = 0L;
            // use nonzero so release for empty CA list won't cause an error 
            this.CRLCount = 1L;
            this.NextCRLDate = DateTime.UtcNow;

        }
        public CARevocationTableEntry() { }

        public DateTime NextCRLDate { get; set; }
        public Int64 IssuedCertCount { get; set; }
        public Int64 RevokedCertCount { get; set; }
        public Int64 CRLCount { get; set; }        
    }
}
