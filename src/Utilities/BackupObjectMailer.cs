/*
 * Emails quarantined backup objects in four ways: to a virus analysis address, to a not-spam
 * analysis address with a caller-given reply-to, back to the original recipients, or to addresses
 * the caller supplies. Draft objects go back to their recipients through the replay directory
 * mailer, which submits the stored message stream. Every other route builds its message with a
 * factory and sends it through the shared email sender. Only the custom address route logs
 * failures and turns them into HumanReadableException.
 */
using System;
using QuarantineBackup.Adapters.LegacyInterop;
using Enterprise.Common;
using Enterprise.Common.Collections;
using Enterprise.Common.Logging;
using Enterprise.Backup.MetadataStore;
using Enterprise.Common.Mailing;
using Enterprise.Common.Localizing;
using Enterprise.Resources.Strings;

namespace BackupServices.Utilities
{
	public sealed class BackupObjectMailer : IBackupObjectMailer
	{
        readonly ReplayDirectoryBasedBackupObjectMailer _replayDirectoryBasedBackupObjectMailer;
        readonly Common.Emailing.IKseEmailSender _emailSender;
		readonly ClimeNotVirusMessageFactory _climeNotVirusMessageFactory;
		readonly ClimeNotSpamMessageFactory _climeNotSpamMessageFactory;
		readonly MessageWithSignatureHeadersFactory _messageWithSignatureHeadersFactory;
		readonly IResourceProvider _resourceProvider;
        readonly IComponentLogger _logger;

        public BackupObjectMailer(Common.Emailing.IKseEmailSender emailSender, ReplayDirectoryBasedBackupObjectMailer replayDirectoryBasedBackupObjectMailer, ClimeNotVirusMessageFactory climeNotVirusMessageFactory, ClimeNotSpamMessageFactory climeNotSpamMessageFactory, MessageWithSignatureHeadersFactory messageWithSignatureHeadersFactory, IResourceProvider resourceProvider, IComponentLogger logger)
		{
			_emailSender = emailSender;
			_replayDirectoryBasedBackupObjectMailer = replayDirectoryBasedBackupObjectMailer;
			_climeNotVirusMessageFactory = climeNotVirusMessageFactory;
			_climeNotSpamMessageFactory = climeNotSpamMessageFactory;
			_messageWithSignatureHeadersFactory = messageWithSignatureHeadersFactory;
			_resourceProvider = resourceProvider;
			_logger = logger;
		}

        public void SendForAnalysis(IQuarantinedObject backupObject)
        {
			_emailSender.SendEmail(_climeNotVirusMessageFactory.CreateMessage(backupObject));
        }

        public void SendClaimNotSpamObjectForAnalysis(IQuarantinedObject backupObject, string replyToAddress)
        {
			_emailSender.SendEmail(_climeNotSpamMessageFactory.CreateMessage(backupObject, replyToAddress));
        }

        public void SendToRecipients(IQuarantinedObject backupObject)
        {
			var backupObjectType = backupObject.GetBackupObjectType();
			// Draft objects are replayed as stored, addressed to their To and Cc recipients and
			// sent from the sender recorded on the object.
			if(backupObjectType == ClientFacade.QuarantineBackupMetadata.MetadataType.Draft)
			{
				_replayDirectoryBasedBackupObjectMailer.SendToRecipients(backupObject);
			}
			else
			{
				// Any other object must have a non-blank stored FromAddress. If it does not,
				// ReleaseAsIsFromDraftsException is thrown and nothing is sent.
				if (backupObject.GetStringOrEmpty("FromAddress").IsNullOrWhiteSpace())
				{
					throw new ReleaseAsIsFromDraftsException(backupObject);
				}
				_emailSender.SendEmail(_messageWithSignatureHeadersFactory.CreateMessage(backupObject));
			}
        }

		public void SendToCustomAddresses(IQuarantinedObject backupObject, string recipientAddresses, string subject, string itemDescription)
		{
            // This check runs outside the try block, so whatever it throws for a blank list
            // reaches the caller without being wrapped.
            Guard.CheckFalse(recipientAddresses.IsNullOrWhiteSpace(), "recipientAddresses is empty");

            try
			{
				// Each parsed address gets its own message with its own signature headers. If one
				// send throws, the recipients before it have already been mailed and the ones
				// after it are skipped.
				recipientAddresses.GetEmails().ForEach(recipient => _emailSender.SendEmail(_messageWithSignatureHeadersFactory.CreateMessage(backupObject, recipient, subject, itemDescription)));
			}
            catch (ContractViolationException exception)
            {
                // A contract violation keeps its own message text for the user.
                _logger.WriteException(exception);
                throw new HumanReadableException(exception.Message);
            }
			catch (Exception exception)
			{
                // Critical exceptions are rethrown unchanged and are not logged. Any other failure
                // is logged and replaced by the localized cannot-send text.
                if (exception.IsCriticalException())
				{
                    throw;
				}
				_logger.WriteException(exception);
				throw new HumanReadableException(_resourceProvider.GetString_Mailer_CannotSendMessage());							
			}
		}
    }
}
