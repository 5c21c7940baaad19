/*
 * Resends a stored draft message as it stands through the replay directory sender. The subject,
 * sender and To/Cc lists are read from the object, and To and Cc are combined into the delivery
 * recipient list. Signature headers are generated for the original sender, and the metadata stream
 * is passed to the sender together with those headers.
 */
using System.IO;
using System.Linq;
using BusinessRules.Scanning;
using Enterprise.Backup.MetadataStore;
using Enterprise.Common.Mailing;
using QuarantineBackup.Adapters.LegacyInterop;
using Common.Emailing;

namespace BackupServices.Utilities
{
	public sealed class ReplayDirectoryBasedBackupObjectMailer
	{
        readonly SignatureHeadersGenerator _signatureHeadersGenerator;
		readonly ReplayDirectoryBasedEmailSender _replayDirectoryBasedEmailSender;
 
        public ReplayDirectoryBasedBackupObjectMailer(ReplayDirectoryBasedEmailSender replayDirectoryBasedEmailSender, SignatureHeadersGenerator signatureHeadersGenerator)
        {
            _replayDirectoryBasedEmailSender = replayDirectoryBasedEmailSender;
            _signatureHeadersGenerator = signatureHeadersGenerator;
        }    

		public void SendToRecipients(IQuarantinedObject backupObject)
        {
            string subject = backupObject.GetStringOrEmpty("Subject");
            string fromAddress = backupObject.GetStringOrEmpty("FromAddress");
            string toAddressesString = backupObject.GetStringOrEmpty("ToAddresses");
            string ccAddressesString = backupObject.GetStringOrEmpty("CcAddresses");
            // Concat keeps duplicates, so an address listed in both To and Cc appears twice.
            var allRecipients = EmailHelper.SplitRecipients(toAddressesString).Concat(EmailHelper.SplitRecipients(ccAddressesString)).ToArray();   
            // The signature covers only the To string; Cc recipients receive the message but are
            // left out of the signed input.
            var headers = _signatureHeadersGenerator.GenerateHeaders(fromAddress, toAddressesString, subject);
	    _replayDirectoryBasedEmailSender.Send(backupObject.Metadata.Stream, fromAddress, allRecipients, headers.GetAllHeaders());
        }
	}
}
