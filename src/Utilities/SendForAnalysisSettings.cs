/*
 * Configured address, subject, body and attachment name read by ClimeNotVirusMessageFactory.
 */
namespace BackupServices.Utilities
{
	public sealed class SendForAnalysisSettings
	{
		public string EmailAddress { get; set; }		
		public string Subject { get; set; }
		public string Body { get; set; }
		public string StoreObjectInAttachmentName { get; set; }
	}
}
