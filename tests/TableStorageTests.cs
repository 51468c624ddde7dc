/*
 * Checks the table-access classes against local storage through their public calls. The checks
 * cover shard and CA-name mapping, profile lookup and caching, revocation counters under
 * concurrent use, filtered block reads of issued certificates, per-requester lookups, chunked
 * responses, FAQ, audit, CA config and OID tables. Every test builds its own rows with Unique
 * keys, so rows left from earlier runs on the same storage do not change the results. Where the
 * code under test has no writer, rows go in directly through Storage.Put. AtOnce runs the
 * concurrency checks.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using IxbeTec;
using Microsoft.WindowsAzure.Storage.Table;
using Xunit;

namespace Security.Tests
{
    public class TableStorageTests
    {
        /// <summary>
        /// xUnit builds a new instance for every test. Init returns at once after the first call,
        /// so this costs little.
        /// </summary>
        public TableStorageTests() { Storage.Init(); }

        /// <summary>
        /// Adds the first 8 hex digits of a new GUID to the prefix, so "Prof" gives a 12-character
        /// key such as "Prof" plus eight hex characters.
        /// </summary>
        static string Unique(string prefix) { return prefix + Guid.NewGuid().ToString("N").Substring(0, 8); }

        /// <summary>
        /// Starts count threads that each wait at a barrier until all count have arrived, then all
        /// run work together. Joining every thread means the caller sees the results only once all
        /// work is done.
        /// </summary>
        static void AtOnce(int count, Action work)
        {
            var start = new System.Threading.Barrier(count);
            var threads = Enumerable.Range(0, count).Select(i => new System.Threading.Thread(() => { start.SignalAndWait(); work(); })).ToList();
            threads.ForEach(t => t.Start());
            threads.ForEach(t => t.Join());
        }

        [Fact]
        public void ShardingAndNames()
        {
            // The test expects 64 shards and local, not cloud, mode.
            Assert.Equal(64, CDTableHandles.DatabaseShardCount);
            Assert.False(CDTableHandles.isCloud);
            Assert.NotNull(CDTableHandles.GetTable(FAQItemTableEntryAccess.FAQItemsName, "anything"));
            // Two lookups of the same table and shard must return the very same handle object,
            // which shows that handles are cached.
            Assert.Same(CDTableHandles.GetTable(OCSPTableEntryAccess.OCSPTableName, 63), CDTableHandles.GetTable(OCSPTableEntryAccess.OCSPTableName, 63));

            // The CA name with and without the true flag, and an address on that domain, must all
            // land on one shard, in the range 0 to 63.
            int rsa = CDTableHandles.GetShardID(CDTableHandles.GetCAName("example.org"));
            Assert.Equal(rsa, CDTableHandles.GetShardID(CDTableHandles.GetCAName("example.org", true)));
            Assert.Equal(rsa, CDTableHandles.GetShardID("alice@example.org"));
            Assert.InRange(rsa, 0, 63);

            // An address comes back lower-cased and split into local part and domain. A host name
            // keeps its case and gives itself plus its parent domain.
            Assert.Equal(new[] { "alice", "example.org" }, CDTableHandles.GetIDNames("Alice@Example.org"));
            Assert.Equal(new[] { "Web.example.org", "example.org" }, CDTableHandles.GetIDNames("Web.example.org"));
            // Assert.Throws needs the exact type, so this expects a plain Exception for a name
            // with no dot.
            Assert.Throws<Exception>(() => CDTableHandles.GetIDNames("nodomain"));

            Assert.Equal(MeldavelCAEnums.RSA_AnonIOTRootCA, CDTableHandles.GetCAName(AuthZClass.anonIdSuffix, true));
            Assert.Equal(MeldavelCAEnums.ECC_SuffixCA + "example.org", CDTableHandles.GetCAName("example.org", true));
        }

        [Fact]
        public void CertificateProfiles()
        {
            string name = Unique("Prof");
            // The profile is created with null as the CA, then changed through "Global". The reads
            // below show both calls reach the same row.
            CertificateProfileTableEntryAccess.CreateModifyCertificateProfileTableEntry(null, name, "first", "1.2.3", false, 1, 365, 30, 0xa0,
                "1.3.6.1.5.5.7.3.2", null, null, true, false, false, null, "", false, false);
            CertificateProfileTableEntryAccess.CreateModifyCertificateProfileTableEntry("Global", name, "second", "1.2.3", false, 3, 200, 30, 0xa0,
                "1.3.6.1.5.5.7.3.2", null, null, true, true, false, "Staff", null, true, false);

            Assert.Contains(name, CertificateProfileTableEntryAccess.ReadCertificateProfileNameTableEntries(null));
            var all = CertificateProfileTableEntryAccess.ReadCertificateProfileTableEntries(null);
            var p = all.Single(e => e.RowKey == name);
            Assert.Equal("second", p.Description);
            // "Staff" is stored lower-cased, and the approve group is built as "approve_" plus the
            // lower-cased profile name.
            Assert.Equal("staff", p.EnrollGroup);
            Assert.Equal("approve_" + name.ToLower(), p.ApproveGroup);
            Assert.Equal(200, p.CertificateLifeDays);
            Assert.True(p.Machine);

            // the Global list is cached for 8 hours
            string later = Unique("Late");
            CertificateProfileTableEntryAccess.CreateModifyCertificateProfileTableEntry(null, later, "", "", false, 0, 1, 1, 0, "", null, null, false, false, false, null, null, false, false);
            // Same list object as the earlier read, so the profile added after it is missing from
            // this list until the cache runs out.
            Assert.Same(all, CertificateProfileTableEntryAccess.ReadCertificateProfileTableEntries("Global"));
            // A lookup by the upper-cased name still finds the row.
            Assert.Equal(name, CertificateProfileTableEntryAccess.ReadCertificateProfileTableEntry(null, name.ToUpper()).RowKey);
            // The enroll group defaults to "request_" plus the lower-cased name.
            Assert.Equal("request_" + later.ToLower(), CertificateProfileTableEntryAccess.ReadCertificateProfileTableEntry("Global", later).EnrollGroup);
            Assert.Null(CertificateProfileTableEntryAccess.ReadCertificateProfileTableEntry(null, Unique("None")));

            // a CA's own profile, not the Global one of that name nor another CA's
            string domain = Unique("pd") + ".org", caA = CDTableHandles.GetCAName("a" + domain), caB = CDTableHandles.GetCAName("b" + domain);
            CertificateProfileTableEntryAccess.CreateModifyCertificateProfileTableEntry(caB, name, "b's", "", false, 0, 1, 1, 0, "", null, null, false, false, false, null, null, false, false);
            // caB's own row wins over the Global profile of the same name.
            Assert.Equal("b's", CertificateProfileTableEntryAccess.ReadCertificateProfileTableEntry(caB, name).Description);
            string both = Unique("Ca");
            CertificateProfileTableEntryAccess.CreateModifyCertificateProfileTableEntry(caA, both, "a's", "", false, 0, 1, 1, 0, "", null, null, false, false, false, null, null, false, false);
            CertificateProfileTableEntryAccess.CreateModifyCertificateProfileTableEntry(caB, both, "b's", "", false, 0, 1, 1, 0, "", null, null, false, false, false, null, null, false, false);
            // Each CA reads its own copy of the name, not the copy another CA stored.
            Assert.Equal("b's", CertificateProfileTableEntryAccess.ReadCertificateProfileTableEntry(caB, both).Description);
        }

        [Fact]
        public void CARevocationBookkeeping()
        {
            string ca = CDTableHandles.GetCAName(Unique("rev") + ".org");
            long crl = 0;
            // With 2 as the second argument, the first issuance returns count 1 and leaves crl at
            // 0.
            Assert.Equal(1, CARevocationTableEntryAccess.IncrementGetIssuedCertCount(ca, 2, ref crl));
            Assert.Equal(0, crl);
            // The second issuance returns count 2 and sets crl to 1.
            Assert.Equal(2, CARevocationTableEntryAccess.IncrementGetIssuedCertCount(ca, 2, ref crl));
            Assert.Equal(1, crl);
            Assert.Equal(1, CARevocationTableEntryAccess.IncrementRevokedCertCount(ca));
            var row = CARevocationTableEntryAccess.ReadCARevocationTableEntry(ca);
            Assert.Equal(2, row.IssuedCertCount);
            Assert.Equal(1, row.RevokedCertCount);

            // issuances and revocations at the same time: no serial twice, no count lost
            string busy = CDTableHandles.GetCAName(Unique("busy") + ".org");
            var serials = new System.Collections.Concurrent.ConcurrentBag<long>();
            // Eight threads each take four serials and revoke once, so 32 serials and 8
            // revocations run at the same time on one CA row.
            AtOnce(8, () =>
            {
                long n = 0;
                for (int i = 0; i < 4; i++)
                    serials.Add(CARevocationTableEntryAccess.IncrementGetIssuedCertCount(busy, 1000, ref n));
                CARevocationTableEntryAccess.IncrementRevokedCertCount(busy);
            });
            // All 32 returned serials must be different.
            Assert.Equal(32, serials.Distinct().Count());
            var counts = CARevocationTableEntryAccess.ReadCARevocationTableEntry(busy);
            // The test checks only lower bounds on the stored counts.
            Assert.True(counts.IssuedCertCount >= 32 && counts.RevokedCertCount >= 8);

            // next CRL time: now when the CA has no row, set only on an existing row
            string none = CDTableHandles.GetCAName(Unique("none") + ".org");
            var next = new DateTime(2031, 5, 6, 7, 8, 9, DateTimeKind.Utc);
            // Setting the time for a CA with no row creates no row. Reading it then gives the
            // current time, checked within a minute either side.
            CARevocationTableEntryAccess.SetNextCRLTime(none, next);
            Assert.InRange(CARevocationTableEntryAccess.GetNextCRLTime(none), DateTime.UtcNow.AddMinutes(-1), DateTime.UtcNow.AddMinutes(1));
            Assert.Null(CARevocationTableEntryAccess.ReadCARevocationTableEntry(none));
            CARevocationTableEntryAccess.SetNextCRLTime(ca, next);
            // The value is turned to UTC before comparing, so the check holds whatever
            // DateTimeKind the value is read back with.
            Assert.Equal(next, CARevocationTableEntryAccess.GetNextCRLTime(ca).ToUniversalTime());

            string t = CertificateRevocationTableEntryAccess.CertificateRevocationTableName;
            // Rows are written by hand with the CA as partition and shard. "1a" expires in 9 days
            // and "1b" expired yesterday.
            Storage.Put(t, new CertificateRevocationTableEntry(ca, "1a") { MyRevocationReason = 1, ExpiryDate = DateTime.UtcNow.AddDays(9), EffectiveRevocationDate = DateTime.UtcNow }, ca);
            Storage.Put(t, new CertificateRevocationTableEntry(ca, "1b") { MyRevocationReason = 4, ExpiryDate = DateTime.UtcNow.AddDays(-1), EffectiveRevocationDate = DateTime.UtcNow }, ca);
            Assert.Equal(4, CertificateRevocationTableEntryAccess.ReadCertificateRevocationTableEntry(ca, "1b").MyRevocationReason);
            Assert.Null(CertificateRevocationTableEntryAccess.ReadCertificateRevocationTableEntry(ca, "1c"));
            Assert.Equal(new[] { "1a" }, CertificateRevocationTableEntryAccess.ReadCertificateRevocationTableEntries(ca).Select(e => e.RowKey));
        }

        [Fact]
        public void IssuedCertificates()
        {
            string ca = CDTableHandles.GetCAName(Unique("iss") + ".org");
            string t = IssuedCertificateTableEntryAccess.IssuedCertificatesTableName;
            foreach (var s in new[] { "0a", "0b", "0c", "1d" })
                Storage.Put(t, new IssuedCertificateTableEntry(ca, s) { RequesterName = s == "0b" ? "bob@x.org" : "amy@x.org", CertificateProfile = s == "1d" ? "machine" : "user", SubjectDN = "CN=" + s }, ca);
            long crl = 0;
            // Four issuances give this CA an issued count of 4, matching the four rows.
            for (int i = 0; i < 4; i++)
                CARevocationTableEntryAccess.IncrementGetIssuedCertCount(ca, 100, ref crl);

            Assert.Equal("CN=0c", IssuedCertificateTableEntryAccess.ReadIssuedCertificateTableEntry(ca, "0c").SubjectDN);
            Assert.Null(IssuedCertificateTableEntryAccess.ReadIssuedCertificateTableEntry(ca, "ff"));
            Func<List<IssuedCertificateTableEntry>, string[]> keys = l => l.Select(e => e.RowKey).ToArray();
            // With true the start key is left out, and the upper-case "0A" still matches "0a".
            Assert.Equal(new[] { "0b", "0c", "1d" }, keys(IssuedCertificateTableEntryAccess.ReadBlockIssuedCertificateTableEntry(ca, "0A", true, null, null)));
            Assert.Equal(new[] { "0a", "0b", "0c", "1d" }, keys(IssuedCertificateTableEntryAccess.ReadBlockIssuedCertificateTableEntry(ca, "0a", false, null, null)));
            // With no start key and a limit of 2, the first two keys come back in key order.
            Assert.Equal(new[] { "0a", "0b" }, keys(IssuedCertificateTableEntryAccess.ReadBlockIssuedCertificateTableEntry(ca, null, false, null, null, 2)));
            Assert.Equal(new[] { "0b" }, keys(IssuedCertificateTableEntryAccess.ReadBlockIssuedCertificateTableEntry(ca, null, false, null, "BOB@x.org")));
            Assert.Equal(new[] { "1d" }, keys(IssuedCertificateTableEntryAccess.ReadBlockIssuedCertificateTableEntry(ca, null, false, "Machine", null)));
            // Starting after the last key gives null, not an empty list.
            Assert.Null(IssuedCertificateTableEntryAccess.ReadBlockIssuedCertificateTableEntry(ca, "1d", true, null, null));
            // 256 live certificates shown one at a time: the block size takes every byte of the count
            Storage.Put(CARevocationTableEntryAccess.CARevocationTableName, new CARevocationTableEntry(ca) { IssuedCertCount = 260, RevokedCertCount = 4 }, ca);
            Assert.Equal(new[] { "0a" }, keys(IssuedCertificateTableEntryAccess.ReadBlockIssuedCertificateTableEntry(ca, "0", false, null, null, 1)));
        }

        [Fact]
        public void PerRequesterLookups()
        {
            string domain = Unique("req") + ".org";
            string me = "me@" + domain, caid = CDTableHandles.GetCAName(domain);
            // Rows are stored in caid's shard, but the reads below pass only me. This works
            // because an address and a CA name on the same domain map to one shard.
            foreach (var r in new[] { "zed@y.org", "amy@y.org", "kim@y.org" })
                Storage.Put(ContactCertLookupTableEntryAccess.ContactCertLookupName, new ContactCertLookupTableEntry(me, r, DateTime.UtcNow.AddDays(1)), caid);
            Assert.Equal(3, ContactCertLookupTableEntryAccess.ReadContactCount(me));
            Assert.Equal("kim@y.org", ContactCertLookupTableEntryAccess.ReadContactCertLookupTableEntry(me, "kim@y.org").RowKey);
            Assert.Null(ContactCertLookupTableEntryAccess.ReadContactCertLookupTableEntry(me, "no@y.org"));
            // Inserted as zed, amy, kim, but read back sorted by row key.
            Assert.Equal(new[] { "amy@y.org", "kim@y.org", "zed@y.org" }, ContactCertLookupTableEntryAccess.ReadContactCertLookupTableEntries(me).Select(e => e.RowKey));

            Storage.Put(UserCertLookupTableEntryAccess.UserCertLookupName, new UserCertLookupTableEntry(me, "5e", caid, DateTime.UtcNow.AddDays(3)), caid);
            var user = UserCertLookupTableEntryAccess.ReadUserCertLookupTableEntries(me).Single();
            Assert.Equal(caid, user.CA_ID);

            // 96,100 characters in all: three full 32,000-character chunks and a last piece of
            // 100.
            string text = new string('a', 32000) + new string('b', 32000) + new string('c', 32000) + new string('d', 100);
            var chunks = new PKIMessageResponseTableEntry("g1", me, text, DateTime.UtcNow.AddHours(1));
            Assert.Equal(new[] { 32000, 32000, 32000, 100 }, new[] { chunks.Response1, chunks.Response2, chunks.Response3, chunks.Response4 }.Select(r => r.Length));
            Assert.Equal(text, chunks.GetResponse());
            var small = new PKIMessageResponseTableEntry("g2", me, "short", DateTime.UtcNow.AddHours(1));
            // A short text fits in Response1, and the later chunks stay null.
            Assert.Null(small.Response2);
            Assert.Equal("short", small.GetResponse());

            string rt = PKIMessageResponseTableAccess.PKIMessageResponseTableName;
            Storage.Put(rt, chunks, me);
            Storage.Put(rt, small, me);
            Assert.Equal(text, PKIMessageResponseTableAccess.ReadPKIMessageResponseTableEntry("g1", me).GetResponse());
            // The test expects a read with null in place of the requester to find g2 as well.
            Assert.Equal("short", PKIMessageResponseTableAccess.ReadPKIMessageResponseTableEntry("g2", null).GetResponse());
            Assert.Null(PKIMessageResponseTableAccess.ReadPKIMessageResponseTableEntry("g3", me));
            // Both responses for this requester come back in key order.
            Assert.Equal(new[] { "g1", "g2" }, PKIMessageResponseTableAccess.ReadExistingPKIMessageResponseTableEntry(me).Select(e => e.RowKey));
        }

        [Fact]
        public void FaqAuditConfigAndOids()
        {
            string c1 = Unique("c1"), c2 = Unique("c2");
            // Null counts FAQ items in every category. The total is read first so that rows from
            // other runs do not matter.
            int before = FAQItemTableEntryAccess.ReadFAQCount(null);
            FAQItemTableEntryAccess.CreateFAQItemTableEntry(c2, "Why", "Because.", DateTime.UtcNow, null);
            FAQItemTableEntryAccess.CreateFAQItemTableEntry(c1, "How", "So.", DateTime.UtcNow, null);
            FAQItemTableEntryAccess.CreateFAQItemTableEntry(c1, "When", "Now.", DateTime.UtcNow, null);
            Assert.Equal(2, FAQItemTableEntryAccess.ReadFAQCount(c1));
            Assert.Equal(before + 3, FAQItemTableEntryAccess.ReadFAQCount(null));
            var cats = FAQItemTableEntryAccess.ReadCategories();
            Assert.Equal(cats.Distinct().Count(), cats.Count);
            // The categories are distinct and sorted: c1 comes before c2 even though c2's item was
            // added first.
            Assert.True(cats.IndexOf(c1) < cats.IndexOf(c2));
            // Items in a category come back sorted by question.
            Assert.Equal(new[] { "How", "When" }, FAQItemTableEntryAccess.ReadFAQItemTableEntries(c1).Select(e => e.RowKey));

            string domain = Unique("aud") + ".org", ee = "eve@" + domain;
            // The last argument is split on commas into NAME=value pairs, which fill RemoteAddr,
            // RemoteHost and UserAgent.
            DownloadAuditTableEntryAccess.CreateDownloadAuditTableEntry("77", "g2", ee, "agent@" + domain, "download", "REMOTE_ADDR=127.0.0.1,REMOTE_HOST=h1,HTTP_USER_AGENT=ua");
            // The pause puts g2 and g1 at clearly different times. The read order follows creation
            // time, since by key g1 would come first.
            System.Threading.Thread.Sleep(20);
            DownloadAuditTableEntryAccess.CreateDownloadAuditTableEntry("77", "g1", ee, ee, "view", "REMOTE_HOST");
            // The lookup by eve matches the third argument, so g3, which has eve only as the
            // fourth argument, is not in eve's list.
            DownloadAuditTableEntryAccess.CreateDownloadAuditTableEntry("77", "g3", "other@" + domain, ee, "view", "");
            var audit = DownloadAuditTableEntryAccess.ReadDownloadAuditTableEntries("77", ee);
            Assert.Equal(new[] { "g2", "g1" }, audit.Select(a => a.RowKey));
            Assert.Equal("127.0.0.1", audit[0].RemoteAddr);
            Assert.Equal("h1", audit[0].RemoteHost);
            Assert.Equal("ua", audit[0].UserAgent);
            Assert.Null(audit[1].RemoteHost);
            // Deletes every entry for eve under "77", and the other user's entry is kept.
            DownloadAuditTableEntryAccess.DeleteDownloadAuditTableEntry("77", ee);
            Assert.Empty(DownloadAuditTableEntryAccess.ReadDownloadAuditTableEntries("77", ee));
            Assert.Single(DownloadAuditTableEntryAccess.ReadDownloadAuditTableEntries("77", "other@" + domain));

            string ca = CDTableHandles.GetCAName(domain);
            Storage.Put(CAConfigTableEntryAccess.CAConfigTableName, new CAConfigTableEntry(ca, MeldavelCAEnums.IDProviders.AzureAD | MeldavelCAEnums.IDProviders.Google, true, false, "cfg"), ca);
            var cfg = CAConfigTableEntryAccess.ReadCAConfigTableEntry(ca);
            // The provider flags are stored as a number and cast back, so the OR of both flags
            // must survive the round trip.
            Assert.Equal(MeldavelCAEnums.IDProviders.AzureAD | MeldavelCAEnums.IDProviders.Google, (MeldavelCAEnums.IDProviders)cfg.idProviders);
            Assert.True(cfg.AllowUserRevoke);
            Assert.Null(CAConfigTableEntryAccess.ReadCAConfigTableEntry(CDTableHandles.GetCAName(Unique("x") + ".org")));

            OIDItemTableEntryAccess.CreateOIDTableEntry("1.3.6.1.5.5.7.3.2", "Client Authentication", CFOID.CFOidGroup.EKU, "client");
            OIDItemTableEntryAccess.CreateOIDTableEntry(new CFOID("2.16.840.1.101.3.4.2.1", "sha256", "hash", CFOID.CFOidGroup.HashAlgo));
            var oids = OIDItemTableEntryAccess.ReadOIDTableEntries();
            // The OID is the partition key, the name is the row key, and the group is stored as an
            // int.
            Assert.Equal((int)CFOID.CFOidGroup.EKU, oids.Single(o => o.PartitionKey == "1.3.6.1.5.5.7.3.2").OidGroup);
            Assert.Equal("sha256", oids.Single(o => o.PartitionKey == "2.16.840.1.101.3.4.2.1").RowKey);
            // A ticks-based OID is new on every run, so it cannot already be in the cached list.
            string late = "1.2.3." + DateTime.UtcNow.Ticks;
            OIDItemTableEntryAccess.CreateOIDTableEntry(late, "late", CFOID.CFOidGroup.Policy, null);
            // Same list object, and it has no new OID, so the OID list is cached after the first
            // read.
            Assert.Same(oids, OIDItemTableEntryAccess.ReadOIDTableEntries());
            Assert.DoesNotContain(oids, o => o.PartitionKey == late);
            // first loads at the same time in a new process each get the whole list
            typeof(OIDItemTableEntryAccess).GetField("OIDs", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Static).SetValue(null, null);
            var loads = new System.Collections.Concurrent.ConcurrentBag<List<OIDTableEntry>>();
            // Four threads load at the same moment, and each copy must hold the full list,
            // including the sha256 entry.
            AtOnce(4, () => loads.Add(OIDItemTableEntryAccess.ReadOIDTableEntries().ToList()));
            Assert.All(loads, l => Assert.Contains(l, o => o.PartitionKey == "2.16.840.1.101.3.4.2.1"));
        }
    }
}
