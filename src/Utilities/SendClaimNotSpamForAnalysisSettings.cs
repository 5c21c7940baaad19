/*
 * Configured subject, body, destination address and both attachment names read by
 * ClimeNotSpamMessageFactory.
 */
namespace BackupServices.Utilities
{
	public sealed class SendClaimNotSpamForAnalysisSettings
	{		
		public string Subject { get; set; }
		public string EmailAddress { get; set; }		
		public string Body { get; set; }				
		public string StoreObjectInAttachmentName { get; set; }
		public string HeadersAttachmentName { get; set; }
	}
}
