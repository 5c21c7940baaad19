namespace BackupServices.ClientFacade
{
	/// <summary>
	/// Mails a stored item, found by its metadata id, in one of four ways.
	/// </summary>
	public interface IBackupObjectSender
	{
		void SendObjectForAnalysis(long metadataId);
		void SendObjectToRecipients(long metadataId);
		void SendClaimNotSpamObjectForAnalysis(long metadataId, string replyToAddress);
		void SendObjectToCustomAddresses(long metadataId, string recipientAddresses, string subject, string itemDescription);
	}
}
