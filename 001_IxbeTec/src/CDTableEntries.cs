using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.WindowsAzure;
using Microsoft.WindowsAzure.Storage;
using Microsoft.WindowsAzure.Storage.Blob;
using Microsoft.WindowsAzure.Storage.Table;


namespace IxbeTec {
    public class CARevocationTableEntryAccess {
          
		public const string CARevocationTableName = "CARevocation";
		public static CARevocationTableEntry ReadCARevocationTableEntry(string CA_ID)
        {
			CloudTable table = CDTableHandles.GetTable(CARevocationTableName, CA_ID);

			TableQuery<CARevocationTableEntry> query = new TableQuery<CARevocationTableEntry>().Where(TableQuery.GenerateFilterCondition("PartitionKey", QueryComparisons.Equal, CA_ID));

			// Only the first row in the CA's partition is used, and null means the CA has no row.
			foreach (CARevocationTableEntry e in table.ExecuteQuery(query))
			{
				return e;
			}
			return null;
		}

		// We need to ensure that only valid certs make it into the CRL
		// we need to do the following steps, to help us not reissue duplicate cert serial numbers on crash / recover
		// 1. Increment the cert count in the revocation table and read the new value in a serial access section
		// 2. Write the cert to the cert table
		// 3. return the new cert serial number
		public static long IncrementGetIssuedCertCount( string CA_ID, int crlPartSize, ref long crlNumber)
        {
			CloudTable table = CDTableHandles.GetTable(CARevocationTableName, CA_ID);

			TableQuery<CARevocationTableEntry> query = new TableQuery<CARevocationTableEntry>().Where(TableQuery.GenerateFilterCondition("PartitionKey", QueryComparisons.Equal, CA_ID));

			// If the partition has no row yet, a fresh entry for CA_ID is used, and the write at
			// the end creates the row.
			CARevocationTableEntry caent = new CARevocationTableEntry(CA_ID);
			foreach (CARevocationTableEntry e in table.ExecuteQuery(query))
			{
				caent = e;
				break;
			}

			// we are ready to issue a new cert. Change the count.
			caent.IssuedCertCount += 1;
			// The CRL partition number is the new serial divided by crlPartSize using integer
			// division. For example, serial 2500 with a part size of 1000 gives CRL number 2. A
			// crlPartSize of zero throws DivideByZeroException.
			crlNumber = caent.IssuedCertCount  / crlPartSize;

			// write back the changes. The whole entity is written, but only while the row is still
			// as read; when another writer came first, the count is read and incremented again.
			if (!WriteIfUnchanged(table, caent))
				return IncrementGetIssuedCertCount(CA_ID, crlPartSize, ref crlNumber);

			// The returned count is the serial for the new certificate. It must be read from the
			// entity written above, not re-queried.
			return caent.IssuedCertCount;
		}

		public static long IncrementRevokedCertCount(string CA_ID)
		{
			CloudTable table = CDTableHandles.GetTable(CARevocationTableName, CA_ID);

			TableQuery<CARevocationTableEntry> query = new TableQuery<CARevocationTableEntry>().Where(TableQuery.GenerateFilterCondition("PartitionKey", QueryComparisons.Equal, CA_ID));

			CARevocationTableEntry caent = new CARevocationTableEntry(CA_ID);
			foreach (CARevocationTableEntry e in table.ExecuteQuery(query))
			{
				caent = e;
				break;
			}

			// As with issued counts, the row is created on first use and the whole entity is
			// written back while the row is still as read.
			caent.RevokedCertCount += 1;

			// write back the changes
			if (!WriteIfUnchanged(table, caent))
				return IncrementRevokedCertCount(CA_ID);

			return caent.RevokedCertCount;
		}

		// Inserts a new row, or replaces a read one only if its ETag still matches; false when
		// another writer created or changed the row in between. A write that landed but whose
		// answer was lost is retried by the client and then reads as a conflict too, so a count
		// may be skipped but never handed out twice.
		static bool WriteIfUnchanged(CloudTable table, CARevocationTableEntry caent)
		{
			try
			{
				table.Execute(caent.ETag == null ? TableOperation.Insert(caent) : TableOperation.Replace(caent));
				return true;
			}
			catch (StorageException e) when (e.RequestInformation.HttpStatusCode == 409 || e.RequestInformation.HttpStatusCode == 412)
			{
				return false;
			}
		}

		public static DateTime GetNextCRLTime(string CA_ID)
		{
			CloudTable table = CDTableHandles.GetTable(CARevocationTableName, CA_ID);

			TableQuery<CARevocationTableEntry> query = new TableQuery<CARevocationTableEntry>().Where(TableQuery.GenerateFilterCondition("PartitionKey", QueryComparisons.Equal, CA_ID));

			foreach (CARevocationTableEntry e in table.ExecuteQuery(query))
			{
				return e.NextCRLDate;
			}

			// With no row for the CA, the current UTC time is returned, so the next CRL counts as
			// due immediately.
			return DateTime.UtcNow;
		}

		public static void SetNextCRLTime(string CA_ID, DateTime newtim)
		{
			CloudTable table = CDTableHandles.GetTable(CARevocationTableName, CA_ID);

			TableQuery<CARevocationTableEntry> query = new TableQuery<CARevocationTableEntry>().Where(TableQuery.GenerateFilterCondition("PartitionKey", QueryComparisons.Equal, CA_ID));

			// Only an existing row is updated. If the CA has no revocation row, the new time is
			// not stored.
			foreach (CARevocationTableEntry e in table.ExecuteQuery(query))
			{
				e.NextCRLDate = newtim;
				if (!WriteIfUnchanged(table, e))
					SetNextCRLTime(CA_ID, newtim);
				return;
			}
		}
	}

	public class CertificateRevocationTableEntry : TableEntity
	{
		public CertificateRevocationTableEntry( string CA_ID, string serial)
		{
			this.PartitionKey = CA_ID;
			this.RowKey = serial;
		}

		public CertificateRevocationTableEntry()
		{ }


		public int MyRevocationReason { get; set; }
		public DateTime EffectiveRevocationDate { get; set; }
		public DateTime ExpiryDate { get; set; }
		public long CRLNumber { get; set; }
	}

	public class CertificateRevocationTableEntryAccess
	{
		public const string CertificateRevocationTableName = "CertificateRevocation";
		public static CertificateRevocationTableEntry ReadCertificateRevocationTableEntry(string CA_ID, string serial)
		{
			CloudTable table = CDTableHandles.GetTable(CertificateRevocationTableName, CA_ID);

			TableQuery<CertificateRevocationTableEntry> query = new TableQuery<CertificateRevocationTableEntry>().Where(TableQuery.CombineFilters(TableQuery.GenerateFilterCondition("PartitionKey", QueryComparisons.Equal, CA_ID), TableOperators.And,
				 TableQuery.GenerateFilterCondition("RowKey", QueryComparisons.Equal, serial)));

			// PartitionKey and RowKey together pick at most one row. Null means the serial is not
			// revoked under this CA.
			foreach (CertificateRevocationTableEntry e in table.ExecuteQuery(query))
			{
				return e;
			}
			return null;
		}

		public static List<CertificateRevocationTableEntry> ReadCertificateRevocationTableEntries(string CA_ID)
		{
			CloudTable table = CDTableHandles.GetTable(CertificateRevocationTableName, CA_ID);

			TableQuery<CertificateRevocationTableEntry> query = new TableQuery<CertificateRevocationTableEntry>().Where(TableQuery.GenerateFilterCondition("PartitionKey", QueryComparisons.Equal, CA_ID));

			List<CertificateRevocationTableEntry> mylist = new List<CertificateRevocationTableEntry>();
			foreach (CertificateRevocationTableEntry e in table.ExecuteQuery(query))
			{
				// Only entries whose ExpiryDate is still in the future, compared against UTC now,
				// are returned. Expired revoked certificates drop out of the list.
				if (e.ExpiryDate > DateTime.UtcNow)
				{
					mylist.Add(e);
				}
			}

			return mylist;
		}
	}

	// constraints on the management interface
	//
	// When the RA begins the certificate enrollment process, it generates a new key pair. It
	// next parses the KeyUsages field of the CertProfile in order to build the Key Usage
	// bits and the Extended Key Usages OIDs.
	// It then proceeds to build PKCS#10 certificate request with the Subject Name, Key Usage bits
	// and extended key usages and sends it to the manager
	// The manager parses the PKCS#10, and checks it against the profile.

	public class CertificateProfileTableEntry : TableEntity
	{
		public CertificateProfileTableEntry(string CA_SKI, string profileName)
		{
			this.PartitionKey = CA_SKI;
			this.RowKey = profileName;
		}

		public CertificateProfileTableEntry()
		{ }

		// some informational fields
		public string Description { get; set; }
		public string ProfileOID { get; set; }
		public bool IsCA { get; set; }
		public int SubjectNameContents { get; set; }
		public int CertificateLifeDays { get; set; }
		public int CertificateExpiryDays { get; set; }

		// contents of the PKCS#10 certificate request
		// 0 = none, 1 = mail,    2 = DNS name,
		// 1 + 2 = mail + DNS
		// 4 = IP address,	8 = URI
		public int KeyUsage { get; set; }
		public string EKUOIDs { get; set; }
		public string Extensions { get; set; }
		public string PolicyOIDs { get; set; }
		public bool IncludeRevocationInfo { get; set; }
		public bool ArchiveKey { get; set; }
		public bool PublishEncryptionCert { get; set; }

		// access control bits
		public string EnrollGroup { get; set; }
		public string ApproveGroup { get; set; }
		public bool Machine { get; set; }
		public bool System { get; set; }
	}

	public class CertificateProfileTableEntryAccess
	{
		public const string CertificateProfilesTableName = "CertificateProfiles";

		// cache of the global profiles
		private static List<CertificateProfileTableEntry> mycachedresults = new List<CertificateProfileTableEntry>();
		private static DateTime cacheTimeout = DateTime.MinValue;

		// get a list of the certificate profile names for a CA.
		public static List<string> ReadCertificateProfileNameTableEntries(string CAID)
		{
			// A null CA ID selects the shared "Global" partition, here and in every profile method
			// below.
			if (CAID == null)
				CAID = "Global";
			
			CloudTable table = CDTableHandles.GetTable(CertificateProfilesTableName, CAID);
			List<string> mylist = new List<string>();

			TableQuery<CertificateProfileTableEntry> query = new TableQuery<CertificateProfileTableEntry>().Where(TableQuery.GenerateFilterCondition("PartitionKey", QueryComparisons.Equal, CAID));

			foreach (CertificateProfileTableEntry e in table.ExecuteQuery(query))
			{
				mylist.Add(e.RowKey);
			}
			return mylist;
		}

		// return the list of certificate profiles for a CA.
		public static List<CertificateProfileTableEntry> ReadCertificateProfileTableEntries(string CAID)
		{
			if (CAID == null)
				CAID = "Global";

			CloudTable table = CDTableHandles.GetTable(CertificateProfilesTableName, CAID);
			List<CertificateProfileTableEntry> mylist = new List<CertificateProfileTableEntry>();

			// Only the "Global" partition is cached. The caller receives the cached list instance
			// itself, so changing it changes what later callers get.
			if (CAID == "Global" && cacheTimeout > DateTime.UtcNow && mycachedresults != null)
			{
				return mycachedresults;
			}

			TableQuery<CertificateProfileTableEntry> query = new TableQuery<CertificateProfileTableEntry>().Where(TableQuery.GenerateFilterCondition("PartitionKey", QueryComparisons.Equal, CAID));

			foreach (CertificateProfileTableEntry e in table.ExecuteQuery(query))
			{
				mylist.Add(e);
			}

			if (CAID == "Global")
			{
				// The cache stays valid for 8 hours from this read. For example, a read at 02:00
				// UTC serves cached results until 10:00 UTC.
				cacheTimeout = DateTime.UtcNow + TimeSpan.FromHours(8.0);
				mycachedresults = mylist;
			}
			return mylist;
		}

		// returns the profile row with the requested name, or null if not found.
		public static CertificateProfileTableEntry ReadCertificateProfileTableEntry(string CAID, string certProfile)
		{
			if (CAID == null)
				CAID = "Global";
			
				CloudTable table = CDTableHandles.GetTable(CertificateProfilesTableName, CAID);
			// The cache holds the Global profiles only, and its name match ignores case. The table
			// query below it matches the exact case within the CA's partition. certProfile must
			// not be null while the cache is live.
			if (CAID == "Global" && cacheTimeout > DateTime.UtcNow && mycachedresults != null)
			{
				foreach (CertificateProfileTableEntry f in mycachedresults)
				{
					if (f.RowKey.ToLower() == certProfile.ToLower())
					{
						return f;
					}
				}
			}

			TableQuery<CertificateProfileTableEntry> query = new TableQuery<CertificateProfileTableEntry>().Where(TableQuery.CombineFilters(TableQuery.GenerateFilterCondition("PartitionKey", QueryComparisons.Equal, CAID), TableOperators.And,
				TableQuery.GenerateFilterCondition("RowKey", QueryComparisons.Equal, certProfile)));

			foreach (CertificateProfileTableEntry e in table.ExecuteQuery(query))
			{
				return e;
			}
			return null;
		}

		public static void CreateModifyCertificateProfileTableEntry(string CA_ID,
			string certProfile,
			string desc, 
			string oid,
			bool isca,
			int subname,
			int certlifedays,
			int certexpirydays,
			int ku, 
			string ekus,
			string policies,
			string extensions,
			bool IncRevInfo,
			bool archive,
			bool publish,
			string enroll, 
			string approve,
			bool machine,
			bool system)
		{
			if (CA_ID == null)
				CA_ID = "Global";

			// add entry to the table
			CloudTable table = CDTableHandles.GetTable(CertificateProfilesTableName, CA_ID);
			CertificateProfileTableEntry newcert = new CertificateProfileTableEntry(CA_ID, certProfile);
			newcert.Description = desc;
			newcert.ProfileOID = oid;
			newcert.IsCA = isca;
			newcert.SubjectNameContents = subname;
			newcert.CertificateLifeDays = certlifedays;
			newcert.CertificateExpiryDays = certexpirydays;
			newcert.KeyUsage = ku;
			newcert.EKUOIDs = ekus;
			newcert.Extensions = extensions;
			newcert.PolicyOIDs = policies;
			newcert.IncludeRevocationInfo = IncRevInfo;
			newcert.ArchiveKey = archive;
			newcert.PublishEncryptionCert = publish;
			// Empty groups default to Request_ or Approve_ plus the profile name, stored in lower
			// case. For example, profile "Email" gets "request_email", so group checks must
			// compare in lower case.
			if (enroll == null || enroll.Length == 0)
			{
				enroll = "Request_" + certProfile;
			}
			newcert.EnrollGroup = enroll.ToLower();
			if (approve == null || approve.Length == 0)
			{
				approve = "Approve_" + certProfile;
			}
			newcert.ApproveGroup = approve.ToLower();
			newcert.Machine = machine;
			newcert.System = system;

			// InsertOrReplace overwrites every column of an existing profile. This write does not
			// refresh the cache, so Global readers may see the old profile until the cache times
			// out.
			TableOperation opp = TableOperation.InsertOrReplace(newcert);
			table.Execute(opp);
		}
	}

	public class PKIMessageResponseTableEntry : TableEntity
	{
		/// <summary>
		/// The response is cut into at most four chunks of 32000 characters, 128000 in all.
		/// Anything beyond that is not stored. For example, 70000 characters become 32000, 32000
		/// and 6000, and Response4 stays null. A null response throws.
		/// </summary>
		public PKIMessageResponseTableEntry(string guid, string requestor, string response, DateTime expiry)
		{
			this.PartitionKey = requestor;
			this.RowKey = guid;
			int start = 0;
			int BytesPerString = 32000;
			int len;

			// store at most 128K of response data here
			if (response.Length - start >= BytesPerString)
				len = BytesPerString;
			else
				len = response.Length - start;

			// The first chunk always exists, even when it is empty for an empty response.
			Response1 = response.Substring(0, len);

			// start advances by a full chunk each time, so each later chunk begins at 32000 times
			// its position minus one.
			start += BytesPerString;
			if (response.Length > start)
			{
				if (response.Length - start >= BytesPerString)
					len = BytesPerString;
				else
					len = response.Length - start;

				Response2 = response.Substring(start, len);
			}

			start += BytesPerString;
			if (response.Length > start)
			{
				if (response.Length - start >= BytesPerString)
					len = BytesPerString;
				else
					len = response.Length - start;

				Response3 = response.Substring(start, len);
			}

			start += BytesPerString;
			if (response.Length > start)
			{
				if (response.Length - start >= BytesPerString)
					len = BytesPerString;
				else
					len = response.Length - start;

				Response4 = response.Substring(start, len);
			}

			// ExpiryDate is stored alongside the chunks. This class only carries it and does not
			// remove expired rows.
			ExpiryDate = expiry;
		}

		public PKIMessageResponseTableEntry()
		{ }

		public DateTime ExpiryDate { get; set; }

		public string Response1 { get; set; }		// header of http response and base64 encoded portion up to 32000 bytes (base64 limit I have seen in practice)
		public string Response2 { get; set; }		// 2nd set of 32000 bytes
		public string Response3 { get; set; }		// 3rd set of 32000 bytes if necessary
		public string Response4 { get; set; }		// 4th set of 32000 bytes if necessary maximum 128000 bytes total
		public long RunTime { get; set; }


		// return the whole response
		public string GetResponse()
		{
			// Null chunks concatenate as empty strings, so short responses come back whole.
			return (Response1 + Response2 + Response3 + Response4);
		}
	}

	public class PKIMessageResponseTableAccess
	{
		public const string PKIMessageResponseTableName = "PKIMessageResponse";

		public static PKIMessageResponseTableEntry ReadPKIMessageResponseTableEntry(string guid, string requestor)
		{
			CloudTable table = CDTableHandles.GetTable(PKIMessageResponseTableName, requestor);

			TableQuery<PKIMessageResponseTableEntry> query;
			// With a null requestor the guid is matched across all partitions, and the first row
			// found is returned.
			if (requestor != null)
				query = new TableQuery<PKIMessageResponseTableEntry>().Where(TableQuery.CombineFilters(TableQuery.GenerateFilterCondition("PartitionKey", QueryComparisons.Equal, requestor), TableOperators.And,
					 TableQuery.GenerateFilterCondition("RowKey", QueryComparisons.Equal, guid)));
			else							// certain subsystems (OCSP) don't know the requestors
				query = new TableQuery<PKIMessageResponseTableEntry>().Where(TableQuery.GenerateFilterCondition("RowKey", QueryComparisons.Equal, guid));

			foreach (PKIMessageResponseTableEntry e2 in table.ExecuteQuery(query))
			{
				return e2;
			}

			return null;
		}

		public static List<PKIMessageResponseTableEntry> ReadExistingPKIMessageResponseTableEntry(string requestor)
		{
			// The table is chosen by the part of the requestor from '@' onward. A requestor
			// without '@' gives IndexOf -1, and Substring then throws ArgumentOutOfRangeException.
			// The partition filter still uses the full requestor.
			CloudTable table = CDTableHandles.GetTable(PKIMessageResponseTableName, requestor.Substring(requestor.IndexOf('@')));

			TableQuery<PKIMessageResponseTableEntry> query;
			List<PKIMessageResponseTableEntry> outp = new List<PKIMessageResponseTableEntry>();

			query = new TableQuery<PKIMessageResponseTableEntry>().Where( TableQuery.GenerateFilterCondition("PartitionKey", QueryComparisons.Equal, requestor));

			foreach (PKIMessageResponseTableEntry e2 in table.ExecuteQuery(query))
			{
				outp.Add(e2);
			}

			return outp;
		}
	}

	// used for RA management interface to undo botched registrations.
	// also to lookup certificates for a requestor, used in key recovery and S/MIME certificate lookups by sender
	// primarily, keep a table of certificates that are looked up by given requestor, so that we can look them back up quickly on key recovery requests.
	public class ContactCertLookupTableEntry : TableEntity, IComparable
	{
		public ContactCertLookupTableEntry(string originator, string requestor, DateTime expiry)
		{
			this.PartitionKey = originator;
			this.RowKey = requestor;
			// PartitionKey is the originator and RowKey the requestor, so each pair has one row
			// and later writes replace it.
			this.ExpirationDate = expiry;
		}

		public ContactCertLookupTableEntry()
		{ }

		public DateTime ExpirationDate { get; set; }

		public int CompareTo(object temp)
		{
			ContactCertLookupTableEntry item = (ContactCertLookupTableEntry)temp;
			// Sorting orders entries by RowKey, the requestor, using culture-sensitive string
			// comparison. Comparing against another type throws InvalidCastException.
			return RowKey.CompareTo(item.RowKey);
		}

	}

	public class ContactCertLookupTableEntryAccess
	{
		public const string ContactCertLookupName = "ContactCertLookup";

		public static int ReadContactCount(string originator)
		{
			// The CA table is picked from the second element returned by GetIDNames. The partition
			// is the full originator.
			string[] AA = CDTableHandles.GetIDNames(originator);
			string caid = CDTableHandles.GetCAName(AA[1], false);

			CloudTable table = CDTableHandles.GetTable(ContactCertLookupName, caid);

			// Rows are read as plain TableEntity only to count them. Every row in the partition is
			// still fetched.
			TableQuery<TableEntity> query = new TableQuery<TableEntity>().Where(TableQuery.GenerateFilterCondition("PartitionKey", QueryComparisons.Equal, originator));
			int count = 0;
			foreach (TableEntity e2 in table.ExecuteQuery(query))
			{
				count++;
			}
			return count;
		}

		public static ContactCertLookupTableEntry ReadContactCertLookupTableEntry(string originator, string requestor)
		{
			string[] AA = CDTableHandles.GetIDNames(originator);
			string caid = CDTableHandles.GetCAName(AA[1], false);

			CloudTable table = CDTableHandles.GetTable(ContactCertLookupName, caid);

			TableQuery<ContactCertLookupTableEntry> query = new TableQuery<ContactCertLookupTableEntry>().Where(TableQuery.CombineFilters(TableQuery.GenerateFilterCondition("PartitionKey", QueryComparisons.Equal, originator), TableOperators.And,
				TableQuery.GenerateFilterCondition("RowKey", QueryComparisons.Equal, requestor)));

			foreach (ContactCertLookupTableEntry e2 in table.ExecuteQuery(query))
			{
				return e2;
			}
			return null;
		}

		// only look at this originator's certs
		public static List<ContactCertLookupTableEntry> ReadContactCertLookupTableEntries(string originator, bool sort = true)
		{
			string[] AA = CDTableHandles.GetIDNames(originator);
			string caid = CDTableHandles.GetCAName(AA[1], false);

			List<ContactCertLookupTableEntry> outp = new List<ContactCertLookupTableEntry>();

			CloudTable table = CDTableHandles.GetTable(ContactCertLookupName, caid);

			TableQuery<ContactCertLookupTableEntry> query = new TableQuery<ContactCertLookupTableEntry>().Where(TableQuery.GenerateFilterCondition("PartitionKey", QueryComparisons.Equal, originator));

			foreach (ContactCertLookupTableEntry e2 in table.ExecuteQuery(query))
			{
				outp.Add(e2);
			}
			// The sorting is done by implementing the IComparable interface in the ContactCertLookupTableEntry class
			if (sort)
				outp.Sort();
			return outp;
		}
	}

	// used for RA management interface to display FAQ in a pretty format
	public class FAQItemTableEntry : TableEntity, IComparable
	{
		public FAQItemTableEntry(string category, string question, string answer, DateTime tim, string comments)
		{
			this.PartitionKey = category;
			this.RowKey = question;
			this.Answer = answer;
			this.FAQItemDate = tim;
			this.Comments = comments;
			// New items start with zero relevance and accuracy.
			this.Relevance = 0;
			this.Accuracy = 0;
		}

		public FAQItemTableEntry()
		{ }

		public DateTime FAQItemDate { get; set; }
		public string Answer { get; set; }
		public string Comments { get; set; }
		public int Relevance { get; set; }
		public int Accuracy { get; set; }

		public int CompareTo(object temp)
		{
			FAQItemTableEntry item = (FAQItemTableEntry)temp;
			// Sorting orders FAQ items by question text.
			return RowKey.CompareTo(item.RowKey);
		}

	}

	public class FAQItemTableEntryAccess
	{
		public const string FAQItemsName = "FAQItems";

		public static int ReadFAQCount(string category)
		{
			// All FAQ methods use one table, not a per-CA one. A null category counts every item.
			CloudTable table = CDTableHandles.GetTable(FAQItemsName, 0);

			TableQuery<FAQItemTableEntry> query;
			int count = 0;
			if (category != null)
				query = new TableQuery<FAQItemTableEntry>().Where(TableQuery.GenerateFilterCondition("PartitionKey", QueryComparisons.Equal, category));
			else
				query = new TableQuery<FAQItemTableEntry>();

			foreach (FAQItemTableEntry e2 in table.ExecuteQuery(query))
			{
				count++;
			}
			return count;
		}

		public static List<string> ReadCategories()
		{
			CloudTable table = CDTableHandles.GetTable(FAQItemsName, 0);

			TableQuery<FAQItemTableEntry> query = new TableQuery<FAQItemTableEntry>();

			List<string> outp = new List<string>();

			// Categories come from a full table scan, in first-seen order, with duplicates dropped
			// by Contains.
			foreach (TableEntity e2 in table.ExecuteQuery(query))
			{
				if (!outp.Contains(e2.PartitionKey))
					outp.Add(e2.PartitionKey);
			}
			return outp;
		}

		public static List<FAQItemTableEntry> ReadFAQItemTableEntries(string category)
		{
			CloudTable table = CDTableHandles.GetTable(FAQItemsName, 0);

			TableQuery<FAQItemTableEntry> query;
			List<FAQItemTableEntry> outp = new List<FAQItemTableEntry>();

			if (category != null)
				query = new TableQuery<FAQItemTableEntry>().Where(TableQuery.GenerateFilterCondition("PartitionKey", QueryComparisons.Equal, category));
			else
				query = new TableQuery<FAQItemTableEntry>();

			foreach (FAQItemTableEntry e2 in table.ExecuteQuery(query))
			{
				outp.Add(e2);
			}
			return outp;
		}

		public static void CreateFAQItemTableEntry(string category, string question, string answer, DateTime tim, string comments)
		{
			// add entry to the table
			CloudTable table = CDTableHandles.GetTable(FAQItemsName, 0);
			// A question is the RowKey, so reusing a question in the same category replaces its
			// answer. Relevance and Accuracy reset to 0.
			TableOperation opp = TableOperation.InsertOrReplace(new FAQItemTableEntry(category, question, answer, tim, comments));
			table.Execute(opp);
		}
	}

	// used for S/MIME certificate lookups and data sharing
	public class DownloadAuditTableEntry : TableEntity, IComparable
	{
		public DownloadAuditTableEntry(string serial, string guid, string endEntityId, string agentId, string action, string client_info)
		{
			this.PartitionKey = serial;
			this.RowKey = guid;
			this.EndEntityId = endEntityId;
			this.AgentId = agentId;
			// ItemDate is the construction time in UTC. CompareTo sorts audit entries by it.
			this.ItemDate = DateTime.UtcNow;
			this.Action = action;
			// Splitting on both ',' and '=' makes keys and values alternate. For example,
			// "REMOTE_HOST=h1,HTTP_USER_AGENT=ua" gives [REMOTE_HOST, h1, HTTP_USER_AGENT, ua]. A
			// value that contains ',' or '=' is cut at that character, and a null client_info
			// throws.
			char[] sep = { ',', '=' };
			string[] AA = client_info.Split(sep);
			// The loop stops one short of the end so that AA[i + 1] always exists. A key in the
			// last position is ignored, and a key that repeats keeps its last value.
			for (int i = 0; i < AA.Length - 1; i++)
			{
				if (AA[i].CompareTo("REMOTE_ADDR") == 0)
				{
					RemoteAddr = AA[i + 1];
				}
				if (AA[i].CompareTo("REMOTE_HOST") == 0)
				{
					RemoteHost = AA[i + 1];
				}
				if (AA[i].CompareTo("HTTP_USER_AGENT") == 0)
				{
					UserAgent = AA[i + 1];
				}
			}
		}

		public int CompareTo(object temp)
		{
			DownloadAuditTableEntry item = (DownloadAuditTableEntry)temp;
			// Sorting orders entries by ItemDate, oldest first. Comparing against anything that is
			// not a DownloadAuditTableEntry throws InvalidCastException.
			return ItemDate.CompareTo(item.ItemDate);
		}

		public DownloadAuditTableEntry()
		{ }

		public string EndEntityId { get; set; }
		public string AgentId { get; set; }
		public DateTime ItemDate { get; set; }
		public string Action { get; set; }
		public string RemoteAddr { get; set; }
		public string RemoteHost { get; set; }
		public string UserAgent { get; set; }
	}
}
