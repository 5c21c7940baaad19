/*
 * Declares the four mailing routes for a backup object: virus analysis, not-spam analysis,
 * original recipients and custom addresses.
 */
using QuarantineBackup.Adapters.LegacyInterop;

namespace BackupServices.Utilities
{
	public interface IBackupObjectMailer
	{
		void SendForAnalysis(IQuarantinedObject backupObject);
		void SendToRecipients(IQuarantinedObject backupObject);
		void SendClaimNotSpamObjectForAnalysis(IQuarantinedObject backupObject, string replyToAddress);		
		void SendToCustomAddresses(IQuarantinedObject backupObject, string recipientAddresses, string subject, string itemDescription);
	}
}
