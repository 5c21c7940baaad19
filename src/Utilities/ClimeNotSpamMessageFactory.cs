/*
 * Builds the not-spam analysis email. Subject, body and destination address come from settings,
 * and the caller's address goes into the reply-to list. Two attachments are added: the raw stored
 * object bytes, and the headers taken from the object's parsed metadata, encoded as UTF-8. The
 * metadata is parsed on every call, so a parse failure escapes from CreateMessage.
 */
using System.Text;
using Enterprise.Common.Mailing;
using QuarantineBackup.Adapters.LegacyInterop;
using BackupServices.ClientFacade.QuarantineBackupMetadata;

namespace BackupServices.Utilities
{
	public sealed class ClimeNotSpamMessageFactory
	{
		readonly SendClaimNotSpamForAnalysisSettings _sendClaimNotSpamForAnalysisSettings;
		readonly ITypedMetadataParser _typedMetadataParser;


		public ClimeNotSpamMessageFactory(SendClaimNotSpamForAnalysisSettings sendClaimNotSpamForAnalysisSettings, ITypedMetadataParser typedMetadataParser)
		{
			_sendClaimNotSpamForAnalysisSettings = sendClaimNotSpamForAnalysisSettings;			
			_typedMetadataParser = typedMetadataParser;
		}

		public IEmailMessage CreateMessage(IQuarantinedObject backupObject, string replyToAddress)
		{
			var emailMessage = new EmailMessage
			{
				Subject = _sendClaimNotSpamForAnalysisSettings.Subject,
				Body = _sendClaimNotSpamForAnalysisSettings.Body
			};
			emailMessage.ToRecipients.Add(_sendClaimNotSpamForAnalysisSettings.EmailAddress);
			// The caller's address is the only reply-to entry, so replies to the analysis mail go
			// back to that address.
			emailMessage.ReplayToRecipients.Add(replyToAddress);
			emailMessage.Attachments.Add(new EmailAttachment(_sendClaimNotSpamForAnalysisSettings.StoreObjectInAttachmentName, backupObject.GetBytes()));
			emailMessage.Attachments.Add(new EmailAttachment(_sendClaimNotSpamForAnalysisSettings.HeadersAttachmentName, GetHeadersBytes(backupObject)));
			return emailMessage;
		}

		/// <summary>
		/// Only the Headers part of the parsed payload is attached.
		/// </summary>
		byte[] GetHeadersBytes(IQuarantinedObject backupObject)
		{		
			var metadata = _typedMetadataParser.ParseTypedMetadata(backupObject.Metadata);
			return Encoding.UTF8.GetBytes(metadata.Payload.Headers);
		}

	}
}
