/*
 * End-to-end tests of the example host's commands. Each test starts the host, runs words through
 * Run, and checks the store folder, the metadata, the mail and replay folders, and the event lines
 * written to output. Item ids come from insertion order: the sample quarantines three items, so
 * the first test's new item is 4, while the tests that start empty number their own items from 1.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using Enterprise.Backup;
using Enterprise.Common;
using Enterprise.ObjectStore;
using Xunit;

namespace BackupServices.Tests
{
	public sealed class JobTests : ExampleRun
	{
		[Fact]
		public void QuarantinedItemComesBackWithItsContent()
		{
			var id = Start().Quarantine(Path.Combine(SampleFolder, "items/invoice.txt"), new Dictionary<string, string> { { "ObjectName", "again.txt" } });

			// The provider takes an int id, so the long is narrowed.
			var storeMetadata = Host.Facade.MetadataProvider.GetStoreMetadataById((int) id);
			using (var content = new MemoryStream())
			{
				storeMetadata.Stream.CopyTo(content);
				Assert.Equal(File.ReadAllBytes(Path.Combine(SampleFolder, "items/invoice.txt")), content.ToArray());
			}
			Assert.Equal("again.txt", storeMetadata.Metadata["ObjectName"]);
			Assert.Equal(4, id);
		}

		[Fact]
		public void DeleteRemovesContentAndMetadataAndTellsOnce()
		{
			Start();

			var output = Run("delete", "2");

			// Deleting one of the three sample items leaves two content files.
			Assert.Equal(2, Files("store").Length);
			Assert.Throws<KeyNotFoundException>(() => Host.Facade.MetadataProvider.GetMetadataById(2));
			Assert.Equal("ObjectDeletedByUser: item 2" + Environment.NewLine, output);
			// With no event manager given, the container's default one is raised.
			var withDefaultEvents = new QuarantineBackupFacade(Host.MetadataStore, new FolderPersistentStore(Path.Combine(Folder, "store")), new StoreObjectPropertiesProvider(), new CurrentTimeProvider(), Host.InstanceId, null);
			new BackupObjectDeleter(withDefaultEvents.MetadataCleaner).DeleteMetadata(3);
			Assert.Single(Files("store"));
		}

		[Fact]
		public void CleanDeletesOldestUntilUnderTheLimitsAndLeavesOtherInstallations()
		{
			// Item 1 belongs to another installation (5,000,000 bytes, 90 days old), and items 2
			// to 4 are 100 KB, 800 KB and 200 KB. The host's own items total 1,126,400 bytes,
			// above 80% of the 1 MB limit (838,860.8). Removing item 2, the oldest, leaves
			// 1,024,000 bytes, still above; removing item 3 leaves 204,800, so deletion stops
			// there.
			Start(false);
			InsertMetadata(5000000, 90, Guid.NewGuid());
			QuarantineBytes(100 * 1024, 40);
			QuarantineBytes(800 * 1024, 2);
			QuarantineBytes(200 * 1024, 1);

			var output = Run("clean");

			Assert.Equal("ObjectDeletedByProduct: item 2" + Environment.NewLine + "ObjectDeletedByProduct: item 3" + Environment.NewLine, output);
			Assert.Single(Files("store"));
			// The larger and older item of the other installation counts toward nothing and stays.
			Assert.NotNull(Host.MetadataStore.GetMetadataById(1));
		}

		[Fact]
		public void ReportTellsHowFullTheStoreIs()
		{
			Start(false);
			// 921,600 of 1,048,576 bytes is about 87.9%, reported as 87, and 900 KB shows as 0 MB,
			// so both figures are truncated.
			QuarantineBytes(900 * 1024, 0);

			Assert.Equal("StoreAlmostFull: The backup store is 87% full. The store holds 0 MB of the 1 MB allowed." + Environment.NewLine, Run("report"));
		}

		[Fact]
		public void AnalysisMailsTheItemPacked()
		{
			Start();

			var output = Run("analysis", "2");

			var mail = Assert.Single(Files("mail"));
			Assert.Contains("To: analysis@example.org\r\n", mail);
			Assert.Contains("Subject: Item for analysis\r\n", mail);
			Assert.Contains("Please analyse the attached item.", mail);
			var attachment = Assert.Single(Attachments(mail));
			Assert.Equal("item.bin", attachment.Key);
			// The invoice text must not appear in plain form because the attachment holds the item
			// encrypted.
			Assert.DoesNotContain("Total due", Encoding.UTF8.GetString(attachment.Value));
			Assert.Equal("ObjectSentForAnalysis: item 2" + Environment.NewLine, output);
		}

		[Fact]
		public void ReleaseReplaysDraftsAndWrapsOtherItems()
		{
			Start();

			// One Run can carry two commands. Item 1, a draft, is replayed as a file with envelope
			// headers in front of its unchanged content. Item 2 is sent as a new HTML mail with
			// the original file attached.
			Run("release", "1", "release", "2");

			var replayed = Assert.Single(Files("replay"));
			Assert.StartsWith("X-Sender: ann@example.com\r\nX-Receiver: bob@example.org\r\nX-Receiver: carol@example.org\r\nMessage-ID: <", replayed);
			Assert.Contains("\r\nX-Signature: ", replayed);
			Assert.EndsWith(File.ReadAllText(Path.Combine(SampleFolder, "items/draft.eml")), replayed);
			var mail = Assert.Single(Files("mail"));
			Assert.Contains("To: bob@example.org, dave@example.org\r\n", mail);
			Assert.Contains("Subject: Your invoice\r\n", mail);
			Assert.Contains("Content-Type: text/html", mail);
			// The sender's angle brackets come out as HTML entities in the body.
			Assert.Contains("This message from Shop &lt;shop@example.net&gt; was", mail);
			Assert.Contains("\r\nX-Signature: ", mail);
			Assert.Equal(File.ReadAllBytes(Path.Combine(SampleFolder, "items/invoice.txt")), Attachments(mail)["invoice.txt"]);
		}

		[Fact]
		public void ClaimNotSpamMailsTheItemAndItsHeaders()
		{
			Start();

			var output = Run("claim", "1", "reply@example.com");

			var mail = Assert.Single(Files("mail"));
			Assert.Contains("To: notspam@example.org\r\n", mail);
			Assert.Contains("Reply-To: reply@example.com\r\n", mail);
			var attachments = Attachments(mail);
			Assert.Equal(File.ReadAllBytes(Path.Combine(SampleFolder, "items/draft.eml")), attachments["message.eml"]);
			// The Headers field of the sample item is sent back byte for byte as its own
			// attachment.
			Assert.Equal(Settings.Items[0].Fields["Headers"], Encoding.UTF8.GetString(attachments["headers.txt"]));
			Assert.Equal("ObjectClaimedAsNotSpamSentForAnalysis: item 1, reply@example.com" + Environment.NewLine, output);
		}

		[Fact]
		public void CustomAddressesGetOneMailEachAndBlankIsRefused()
		{
			Start();

			Run("custom", "2", "eve@example.org; frank@example.org", "Quarantined file", "A file from the backup");
			// An address list holding only a space gets the error line and no mail, so the folder
			// still holds just the first call's two mails.
			var error = Run("custom", "2", " ", "Quarantined file", "A file from the backup");

			var mails = Files("mail");
			// The list "a; b" is split into one mail per address; each To header is read out and
			// sorted because file order isn't fixed.
			Assert.Equal(new[] { "eve@example.org", "frank@example.org" }, mails.Select(mail => mail.Split("\r\nTo: ")[1].Split("\r\n")[0]).OrderBy(to => to));
			Assert.All(mails, mail => Assert.Contains("Subject: Quarantined file\r\n", mail));
			Assert.All(mails, mail => Assert.Contains("A file from the backup", mail));
			Assert.Contains("error: Failed to send the item to the given addresses.", error);
		}
	}
}
