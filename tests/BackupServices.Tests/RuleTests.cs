/*
 * Unit tests for the rules behind the host's commands. The test class stands in as clock and
 * sleeper, so DeletionLimiter's waits are recorded, not slept, and time moves only when a test
 * sets _now. The other tests change settings before Start, or build the factories directly from
 * hand-made metadata, to check thresholds, the analysis pack header, the release message and
 * release failures.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Security.Cryptography;
using System.Text;
using BackupServices.ClientFacade;
using BackupServices.Utilities;
using BusinessRules.Scanning;
using Common.Emailing;
using Configuration.SecurityForExchange.Backup;
using Enterprise.Backup.MetadataStore;
using Enterprise.Common;
using Enterprise.Common.Localizing;
using QuarantineBackup.Adapters.LegacyInterop;
using Resources.Strings;
using Xunit;

namespace BackupServices.Tests
{
	public sealed class RuleTests : ExampleRun, ICurrentTimeProvider, ISleeper
	{
		/// <summary>
		/// A fixed start instant that tests advance by hand.
		/// </summary>
		DateTime _now = new DateTime(2026, 1, 1);
		readonly List<TimeSpan> _sleeps = new List<TimeSpan>();

		DateTime ICurrentTimeProvider.GetCurrentUtcTime() => _now;

		void ISleeper.Sleep(TimeSpan duration) => _sleeps.Add(duration);

		[Fact]
		public void DeletionLimiterSleepsOnlyWhenItsWindowIsOverfull()
		{
			// Two deletions per second are allowed. Two calls at the start pass. A third, half a
			// second in, sleeps the remaining 0.5 s. At 1.1 s two more pass with no new sleep.
			var limiter = new DeletionLimiter(2, this, this);

			limiter.WaitUntilDeletionIsAllowed();
			limiter.WaitUntilDeletionIsAllowed();
			Assert.Empty(_sleeps);
			_now = _now.AddSeconds(0.5);
			limiter.WaitUntilDeletionIsAllowed();
			Assert.Equal(new[] { TimeSpan.FromSeconds(0.5) }, _sleeps);
			_now = _now.AddSeconds(0.6);
			limiter.WaitUntilDeletionIsAllowed();
			limiter.WaitUntilDeletionIsAllowed();
			Assert.Single(_sleeps);
		}

		[Fact]
		public void BackupConfigurationNeedsItsSubsetAndGivesBytes()
		{
			var configuration = new BackupConfiguration();

			// Reading a limit before ConfigurationSubset is set throws.
			Assert.Throws<InvalidOperationException>(() => configuration.MaxStorageSize);
			configuration.ConfigurationSubset = new BackupConfigurationSubset { MaxStorageSizeInMegaBytes = 5000 };
			// 5000 MB × 1,048,576 gives 5,242,880,000 bytes, more than an int can hold.
			Assert.Equal(5242880000ul, configuration.MaxStorageSize);
		}

		[Theory]
		[InlineData(838861ul, 1u, true, "StoreAlmostFull: The backup store is 80% full. The store holds 0 MB of the 1 MB allowed.")]
		[InlineData(838860ul, 1u, true, "")]
		[InlineData(1048576ul, 1u, true, "StoreFull: The backup store is full (100%). The store holds 1 MB of the 1 MB allowed.")]
		[InlineData(1048576ul, 1u, false, "")]
		[InlineData(1048576ul, 0u, true, "")]
		public void ReporterFiresInsideItsBandOnly(ulong size, uint limitInMegaBytes, bool useLimit, string expected)
		{
			Settings.Backup.MaxStorageSizeInMegaBytes = limitInMegaBytes;
			Settings.Backup.UseMaxStorageSizeInMegaBytes = useLimit;
			Start(false);
			InsertMetadata(size, 0);
			// An equal item of another installation is added; since the 838,860 case stays silent,
			// it isn't counted.
			InsertMetadata(size, 0, Guid.NewGuid());

			Assert.Equal(expected, Run("report").Trim());
		}

		[Theory]
		[InlineData(false, true, 838761ul, "1")]
		[InlineData(true, false, 838761ul, "1")]
		[InlineData(true, false, 838760ul, "")]
		[InlineData(true, false, 838861ul, "1,2")]
		[InlineData(false, false, 838861ul, "")]
		public void PurgerDeletesOldestWhileEitherLimitIsExceeded(bool useSize, bool useAge, ulong secondItemSize, string deleted)
		{
			Settings.Backup.UseMaxStorageSizeInMegaBytes = useSize;
			Settings.Backup.UseMaxDaysSpentInStorage = useAge;
			Start(false);
			InsertMetadata(100, 31);
			InsertMetadata(secondItemSize, 0);
			InsertMetadata(0, 0);

			var output = Run("clean");

			Assert.Equal(deleted, output.Replace("ObjectDeletedByProduct: item ", "").Trim().Replace(Environment.NewLine, ","));
		}

		[Theory]
		[InlineData("Disinfected", "invoice.txt", "2026-12-01", "Status: 2\r\nDescription: invoice.txt\r\nEngineBaseCreationTime: 2026-12-01T00:00:00\r\n")]
		[InlineData("infected", null, null, "Status: 0\r\nDescription: item.bin\r\nEngineBaseCreationTime: 2009-12-01T00:00:00\r\n")]
		[InlineData(null, "", null, "Status: 0\r\nDescription: item.bin\r\n")]
		public void AnalysisPackMapsTheVerdictAndFallsBack(string verdict, string objectName, string engineTime, string expectedHeader)
		{
			var metadata = new Metadata();
			metadata["Verdict"] = verdict;
			metadata["ObjectName"] = objectName;
			metadata["EngineDatabaseCreationTime"] = engineTime;

			var message = new ClimeNotVirusMessageFactory(Settings.SendForAnalysis).CreateMessage(new QuarantinedObject(new StoreMetadata(new MemoryStream(new byte[] { 1, 2, 3 }), metadata)));

			// Only the plain header is compared, because the encrypted part after it differs on
			// every run.
			Assert.StartsWith(expectedHeader, Encoding.UTF8.GetString(message.Attachments.Single().Content));
		}

		[Theory]
		[InlineData("Draft", "message.eml")]
		[InlineData("Body", "body.htm")]
		[InlineData("Attachment", "report.pdf")]
		public void ReleaseMessageNamesThePartByTypeAndSendsEachRecipientOnce(string type, string attachmentName)
		{
			var metadata = new Metadata();
			metadata["Type"] = type;
			metadata["ObjectName"] = "report.pdf";
			// A fresh random 32-byte key makes the signature values differ each run, so only the
			// header names are checked.
			var factory = new MessageWithSignatureHeadersFactory(new SignatureHeadersGenerator("server", RandomNumberGenerator.GetBytes(32)), new ConfiguredNotificationsSenderAddressProvider("backup@example.com"),
				new AddressRecipientNameResolverFactory(), new ResourceManagerResourceProvider(StringResources.ResourceManager));

			var message = factory.CreateMessage(new QuarantinedObject(new StoreMetadata(new MemoryStream(), metadata)), "a@example.org; a@example.org, b@example.org", "Subject", "Body");

			Assert.Equal(attachmentName, message.Attachments.Single().Name);
			Assert.Equal(new[] { "a@example.org", "b@example.org" }, message.ToRecipients);
			Assert.Equal(new[] { "X-Signature-Server-Id", "X-Signature", "X-Signature-Time" }, message.Headers.Select(header => header.Name));
		}

		[Theory]
		[InlineData("", 1, "Failed to send the item to its recipients.\nThe replay directory of the mail server is not configured or does not exist.")]
		[InlineData("absent", 1, "Failed to send the item to its recipients.\nThe replay directory of the mail server is not configured or does not exist.")]
		[InlineData("replay", 3, "Failed to send the item to its recipients.\nThe item has no sender address; only a draft can be released as it is.")]
		public void ReleaseFailuresSayWhy(string replayDirectory, int item, string expected)
		{
			Settings.ReplayDirectory = replayDirectory;
			Start();

			var output = Run("release", item.ToString());

			// The expected text uses '\n', and the output uses the platform's line ending.
			Assert.EndsWith("error: " + expected.Replace("\n", Environment.NewLine) + Environment.NewLine, output);
			// A failed release writes nothing to the replay folder.
			Assert.Empty(Directory.GetFiles(Path.Combine(Folder, "replay")));
		}
	}
}
