/*
 * Wraps an Azure storage queue that carries CDPKICAMessage objects between roles as XML:
 * QStorageSettings resolves the queue from a configuration setting named after it, and
 * QMessagesWorkerClient serializes messages onto it and parses them back.
 */
using Microsoft.WindowsAzure;
using Microsoft.WindowsAzure.Storage;
using Microsoft.WindowsAzure.Storage.Queue;
using System.IO;
using System.Xml;
using System.Xml.Serialization;
using System.Text;

// Q Interface methods to allow for easy communication between the web and worker roles

namespace IxbeTec
{
	// Q Settings for the qName
	public class QStorageSettings
	{
		public CloudStorageAccount StorageAccount;
		public CloudQueueClient QClient;
		public readonly string QName;
		public CloudQueue Q;
		public bool InternalQ;
		public bool devStorage;

		/// <summary>
		/// The setting named qname holds the connection string; the queue uses qname lowercased,
		/// since Azure queue names must be lowercase. init creates the queue if absent.
		/// </summary>
		public QStorageSettings( string qname, bool internalQ, bool init = false)
		{
			string acctinfo = CloudConfigurationManager.GetSetting(qname);
			if (acctinfo == @"UseDevelopmentStorage=true")
				devStorage = true;
			InternalQ = internalQ;
			QName = qname.ToLower();
			StorageAccount = CloudStorageAccount.Parse(acctinfo);
			QClient = StorageAccount.CreateCloudQueueClient();
			Q = QClient.GetQueueReference(QName);
			if (init)
				Q.CreateIfNotExists();
		}
	};

	// Tx messages and process results
	public class QMessagesWorkerClient
	{
		public QStorageSettings qStore;
		
		public QMessagesWorkerClient(QStorageSettings theQStore)
		{
			qStore = theQStore;
		}

		public static CDPKICAMessage GetMessage(string xmlString)
		{
			var theSerializer = new CDPKICAMessage();
			var doc = new XmlDocument();
			// A null XmlResolver stops LoadXml from fetching external DTDs or entities the message
			// names.
			doc.XmlResolver = null;
			doc.LoadXml(xmlString);
			var reader = new XmlNodeReader(doc.DocumentElement);
			var stuff = new XmlSerializer(theSerializer.GetType());
			return (CDPKICAMessage)stuff.Deserialize(reader);
		}

		public static string GetMessage(CDPKICAMessage m)
		{
			XmlSerializer serializer = new XmlSerializer(m.GetType());
			StringBuilder sb = new StringBuilder();
			StringWriter writer = new StringWriter(sb);
			serializer.Serialize(writer, m);
			return sb.ToString();
		}

		public void SendQMessages(CDPKICAMessage m)
		{
			
			// The body is the XML from GetMessage(m), which GetMessage(string) reverses on
			// receipt.
			CloudQueueMessage cqm = new CloudQueueMessage( GetMessage(m));
			qStore.Q.AddMessage(cqm);
		}
	}
}
