/*
 * Builds a quarantine backup facade over an in-memory metadata store and a folder of stored files,
 * then builds the sender, deleter, cleaner and two fullness reporters on top of it. Every part
 * logs to the same TextWriter. Quarantine inserts a file with its metadata through the facade. Run
 * then reads a flat word list as commands, each taking its arguments from the words that follow
 * it. Both depend on the objects the constructor builds.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Security.Cryptography;
using BackupServices.ClientFacade.QuarantineBackupMetadata;
using BackupServices.Utilities;
using BusinessRules.Scanning;
using Common.Emailing;
using Enterprise.Backup;
using Enterprise.Backup.Events;
using Enterprise.Backup.MetadataStore;
using Enterprise.Common;
using Enterprise.Common.Localizing;
using Enterprise.Common.Logging;
using Enterprise.Common.Scheduling;
using Enterprise.ObjectStore;
using QuarantineBackup.Adapters.Events;
using QuarantineBackup.Adapters.LegacyInterop;
using Resources.Strings;

namespace BackupServices.Example
{
	/// <summary>
	/// Does the host's part: builds the backup services over the stand-ins, quarantines items and
	/// runs the commands. The store goes to OUTPUT-FOLDER/store and mail to OUTPUT-FOLDER/mail.
	/// </summary>
	public sealed class BackupHost
	{
		/// <summary>
		/// There is one id per host. It is stamped on every quarantined item as InstallationId and
		/// handed to the facade and reporters. In "N" form (32 hex digits, no hyphens) it becomes
		/// the signing server id.
		/// </summary>
		public readonly Guid InstanceId = Guid.NewGuid();
		public readonly InMemoryMetadataStore MetadataStore = new InMemoryMetadataStore();
		public readonly QuarantineBackupFacade Facade;
		readonly TextWriter _output;
		readonly BackupObjectSender _sender;
		readonly BackupObjectDeleter _deleter;
		readonly BackupCleaner _cleaner;
		readonly BackupFullnessReporter[] _reporters;

		public BackupHost(HostSettings settings, string outputFolder, TextWriter output)
		{
			_output = output;
			var eventManager = new QuarantineBackupEventManager();
			eventManager.ObjectDeletedByUser += metadata => output.WriteLine("ObjectDeletedByUser: item " + metadata.MetadataId);
			eventManager.ObjectDeletedByProduct += metadata => output.WriteLine("ObjectDeletedByProduct: item " + metadata.MetadataId);
			Facade = new QuarantineBackupFacade(MetadataStore, new FolderPersistentStore(Path.Combine(outputFolder, "store")), new StoreObjectPropertiesProvider(), new CurrentTimeProvider(), InstanceId, eventManager);

			var configuration = new BackupConfiguration { ConfigurationSubset = settings.Backup };
			var resourceProvider = new ResourceManagerResourceProvider(StringResources.ResourceManager);
			var logger = new TextWriterLogger<BackupStoreEvent>(output);
			var serviceFactory = new BackupServiceFactory(Facade, configuration, settings.MaxDeletionsPerSecond);
			// A fresh random 32-byte key is made each time a host is built and is kept only inside
			// this generator. The replay mailer and the signed-message factory share it.
			var signatureHeadersGenerator = new SignatureHeadersGenerator(InstanceId.ToString("N"), RandomNumberGenerator.GetBytes(32));
			// The replay directory belongs to the mail server: it is not created here.
			var replayDirectory = string.IsNullOrEmpty(settings.ReplayDirectory) ? "" : Path.Combine(outputFolder, settings.ReplayDirectory);
			// Ordinary mail goes under OUTPUT-FOLDER/mail. The replay sender gets replayDirectory,
			// which is empty when the setting is unset and otherwise resolved against
			// outputFolder. An absolute setting wins, since Path.Combine discards the first part
			// then.
			var mailer = new BackupObjectMailer(new PickupDirectoryEmailSender(settings.NotificationsSenderAddress, Path.Combine(outputFolder, "mail")),
				new ReplayDirectoryBasedBackupObjectMailer(new ReplayDirectoryBasedEmailSender(replayDirectory), signatureHeadersGenerator),
				new ClimeNotVirusMessageFactory(settings.SendForAnalysis),
				new ClimeNotSpamMessageFactory(settings.SendClaimNotSpamForAnalysis, new TypedMetadataParser()),
				new MessageWithSignatureHeadersFactory(signatureHeadersGenerator, new ConfiguredNotificationsSenderAddressProvider(settings.NotificationsSenderAddress), new AddressRecipientNameResolverFactory(), resourceProvider),
				resourceProvider, logger);

			_sender = new BackupObjectSender(serviceFactory, mailer, new TextWriterAdaptersEventGenerator(output), resourceProvider, logger);
			_deleter = new BackupObjectDeleter(Facade.MetadataCleaner);
			_cleaner = new BackupCleaner(serviceFactory);
			// The two reporters read the same metadata and configuration, and "report" runs them
			// first to last. They differ in event, text and the two numbers after it: 80 and 100
			// for StoreAlmostFull, 100 and uint.MaxValue for StoreFull. With percentage 85, the
			// first text is "The backup store is 85% full."
			_reporters = new[]
			{
				new BackupFullnessReporter(Facade.MetadataProvider, configuration, logger, resourceProvider, BackupStoreEvent.StoreAlmostFull, percentage => "The backup store is " + percentage + "% full.", 80, 100, InstanceId),
				new BackupFullnessReporter(Facade.MetadataProvider, configuration, logger, resourceProvider, BackupStoreEvent.StoreFull, percentage => "The backup store is full (" + percentage + "%).", 100, uint.MaxValue, InstanceId)
			};
		}

		/// <summary>
		/// Quarantines a file with its fields and the host's own: installation, store object id,
		/// size and the time added (now, unless the fields give one).
		/// </summary>
		public long Quarantine(string file, IDictionary<string, string> fields)
		{
			// Caller fields are copied first so the host's fields below overwrite any of the same
			// name. For example, a "Size" given in the fields is replaced by the file's real
			// length.
			var metadata = new Metadata();
			foreach (var field in fields)
				metadata[field.Key] = field.Value;
			var storeObjectId = Guid.NewGuid();
			metadata["InstallationId"] = InstanceId;
			metadata["StoreObjectId"] = storeObjectId;
			metadata["Size"] = (ulong) new FileInfo(file).Length;
			// A given TimeAdded is parsed with the invariant culture. Text without an offset
			// counts as UTC, and text with one is converted, so 10:00+02:00 is stored as 08:00.
			// Either way a DateTime replaces the copied string. Unparsable text throws
			// FormatException.
			metadata["TimeAdded"] = fields.TryGetValue("TimeAdded", out var timeAdded)
				? DateTime.Parse(timeAdded, CultureInfo.InvariantCulture, DateTimeStyles.AssumeUniversal | DateTimeStyles.AdjustToUniversal)
				: DateTime.UtcNow;
			Facade.QuarantineBackupInserter.InsertObject(new StoreObject(storeObjectId, File.OpenRead(file)), metadata);
			_output.WriteLine("quarantined item " + metadata.MetadataId + ": " + metadata["ObjectName"]);
			// This method never sets the id, so it is read only after the insert has given it one.
			return metadata.MetadataId;
		}

		/// <summary>
		/// Runs the commands in order; a HumanReadableException is printed and the next one runs.
		/// </summary>
		public void Run(IList<string> words)
		{
			// The index moves both here and in Next, so each command consumes exactly the words
			// its case reads. For example, "claim 3 a@x release 3" runs claim(3, "a@x") and then
			// release(3). Arguments are evaluated left to right, which fixes the order of custom's
			// four words.
			for (var index = 0; index < words.Count;)
			{
				var command = words[index++];
				string Next() => words[index++];
				try
				{
					switch (command)
					{
						case "analysis": _sender.SendObjectForAnalysis(long.Parse(Next())); break;
						case "release": _sender.SendObjectToRecipients(long.Parse(Next())); break;
						case "claim": _sender.SendClaimNotSpamObjectForAnalysis(long.Parse(Next()), Next()); break;
						case "custom": _sender.SendObjectToCustomAddresses(long.Parse(Next()), Next(), Next(), Next()); break;
						case "delete": _deleter.DeleteMetadata(long.Parse(Next())); break;
						case "report": Array.ForEach(_reporters, reporter => reporter.Execute(TaskStartReason.Scheduled)); break;
						case "clean": _cleaner.Execute(TaskStartReason.Scheduled); break;
						// Only HumanReadableException is caught. This exception, a FormatException
						// from long.Parse, or an out-of-range index when Next passes the last word
						// ends Run, and the remaining commands are skipped.
						default: throw new ArgumentException("Unknown command " + command + ".");
					}
				}
				catch (HumanReadableException exception)
				{
					_output.WriteLine("error: " + exception.Message);
				}
			}
		}
	}
}
