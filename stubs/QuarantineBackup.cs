// Stand-in for the quarantine backup adapters of the product (QuarantineBackup.Adapters), which
// can't be had here: the legacy item and service interfaces over the facade, the adapter events
// written as lines, and the analysis container, whose AES key stays with it since the lab that
// would read it isn't here.
using System;
using System.Globalization;
using System.IO;
using System.Security.Cryptography;
using System.Text;
using BackupServices.ClientFacade;
using Enterprise.Backup.MetadataStore;

namespace QuarantineBackup.Adapters.LegacyInterop
{
	public interface IQuarantinedObject : IDisposable
	{
		object this[string field] { get; }
		byte[] GetBytes();
		StoreMetadata Metadata { get; }
	}

	public sealed class QuarantinedObject : IQuarantinedObject
	{
		public QuarantinedObject(StoreMetadata metadata) { Metadata = metadata; }

		public StoreMetadata Metadata { get; }

		public object this[string field] => Metadata.Metadata[field];

		/// <summary>
		/// The whole stored content, on every call.
		/// </summary>
		public byte[] GetBytes()
		{
			var content = new MemoryStream();
			Metadata.Stream.Position = 0;
			Metadata.Stream.CopyTo(content);
			return content.ToArray();
		}

		public void Dispose() => Metadata.Stream.Dispose();
	}

	public interface IBackupConfiguration
	{
		bool UseMaxDaysSpentInStorage { get; }
		int MaxDaysSpentInStorage { get; }
		bool UseMaxStorageSize { get; }
		ulong MaxStorageSize { get; }
	}

	public interface IBackupCleaner
	{
		void DeleteSuperfluousObjects();
	}

	public interface IBackupBrowser
	{
		IQuarantinedObject GetObjectById(long objectId);
	}

	public interface IBackupServiceFactory
	{
		IBackupCleaner CreateBackupCleaner();
		IBackupBrowser CreateBackupBrowser();
	}

	/// <summary>
	/// Opens items and purges the store through the facade, to the configured limits.
	/// </summary>
	public sealed class BackupServiceFactory : IBackupServiceFactory, IBackupCleaner, IBackupBrowser
	{
		readonly IQuarantineBackupFacade _facade;
		readonly IBackupConfiguration _configuration;
		readonly uint _maxDeletionsPerSecond;

		public BackupServiceFactory(IQuarantineBackupFacade facade, IBackupConfiguration configuration, uint maxDeletionsPerSecond)
		{
			_facade = facade;
			_configuration = configuration;
			_maxDeletionsPerSecond = maxDeletionsPerSecond;
		}

		public IBackupCleaner CreateBackupCleaner() => this;

		public IBackupBrowser CreateBackupBrowser() => this;

		public IQuarantinedObject GetObjectById(long objectId) => new QuarantinedObject(_facade.MetadataProvider.GetStoreMetadataById((int) objectId));

		public void DeleteSuperfluousObjects()
		{
			_facade.QuarantineBackupDataPurger.PurgeQuarantine(new CleaningParameters
			{
				UseOptimalStorageSize = _configuration.UseMaxStorageSize,
				OptimalStorageSize = _configuration.MaxStorageSize,
				UseMaxDaysInStorage = _configuration.UseMaxDaysSpentInStorage,
				MaxDaysInStorage = _configuration.MaxDaysSpentInStorage,
				MaxDeletionsPerSecond = _maxDeletionsPerSecond
			});
		}
	}
}

namespace QuarantineBackup.Adapters.Events
{
	public interface IQuarantineBackupAdaptersEventGenerator
	{
		void OnObjectSentForAnalysis(Metadata metadata);
		void OnObjectSentToRecipients(Metadata metadata);
		void OnObjectClaimedAsNotSpamSentForAnalysis(Metadata metadata, string replyToAddress);
		void OnObjectSentToCustomAddresses(Metadata metadata, string recipientAddresses);
	}

	/// <summary>
	/// Writes one line an event: its name, the item's id and the address it names.
	/// </summary>
	public sealed class TextWriterAdaptersEventGenerator : IQuarantineBackupAdaptersEventGenerator
	{
		readonly TextWriter _writer;

		public TextWriterAdaptersEventGenerator(TextWriter writer) { _writer = writer; }

		public void OnObjectSentForAnalysis(Metadata metadata) => Write("ObjectSentForAnalysis", metadata, "");

		public void OnObjectSentToRecipients(Metadata metadata) => Write("ObjectSentToRecipients", metadata, "");

		public void OnObjectClaimedAsNotSpamSentForAnalysis(Metadata metadata, string replyToAddress) => Write("ObjectClaimedAsNotSpamSentForAnalysis", metadata, ", " + replyToAddress);

		public void OnObjectSentToCustomAddresses(Metadata metadata, string recipientAddresses) => Write("ObjectSentToCustomAddresses", metadata, ", " + recipientAddresses);

		void Write(string eventName, Metadata metadata, string address) => _writer.WriteLine(eventName + ": item " + metadata.MetadataId + address);
	}
}

namespace QuarantineBackup.Adapters.AdaptersImplementation
{
	public enum DataEncryptorStatus
	{
		Infected = 1,
		Neutralized = 2,
		Changed = 3,
		Protected = 4
	}

	/// <summary>
	/// Packs an item for analysis: status, description and engine time in a plain header, then
	/// the AES IV and the item encrypted.
	/// </summary>
	public sealed class KseDataEncrypter
	{
		public int Status { get; set; }
		public string Description { get; set; }
		public DateTime EngineBaseCreationTime { get; set; }

		public byte[] EncryptBuffer(byte[] buffer)
		{
			using (var aes = Aes.Create())
			using (var container = new MemoryStream())
			{
				var header = "Status: " + Status + "\r\nDescription: " + Description + "\r\nEngineBaseCreationTime: " + EngineBaseCreationTime.ToString("s", CultureInfo.InvariantCulture) + "\r\n\r\n";
				container.Write(Encoding.UTF8.GetBytes(header));
				container.Write(aes.IV);
				container.Write(aes.EncryptCbc(buffer, aes.IV));
				return container.ToArray();
			}
		}
	}
}
