/*
 * Wraps each string of the backup services as an extension method on IResourceProvider. Each
 * method passes its resource name and arguments to Format. Format reads the text through the
 * provider and fills {0}, {1} and so on with the arguments in order.
 */
using System.Resources;
using Enterprise.Common.Localizing;

namespace Resources.Strings
{
	/// <summary>
	/// The backup services' strings from Strings.resx, each read through the host's resource
	/// provider and formatted with its arguments.
	/// </summary>
	public static class StringResources
	{
		/// <summary>
		/// A single shared manager reads the "BackupServices.Resources.Strings" resources embedded
		/// in this assembly. BackupHost wraps it in a resource provider, and lookups follow the
		/// current UI culture.
		/// </summary>
		public static readonly ResourceManager ResourceManager = new ResourceManager("BackupServices.Resources.Strings", typeof(StringResources).Assembly);

		/// <summary>
		/// The sizes arrive already as text, so the number format is the caller's choice.
		/// megaBytesInBackup fills {0} and maxBackupSize fills {1}.
		/// </summary>
		public static string GetString_Backup_FullnessDecisionExplanation(this IResourceProvider resourceProvider, string megaBytesInBackup, string maxBackupSize)
		{
			return Format(resourceProvider, "Backup_FullnessDecisionExplanation", megaBytesInBackup, maxBackupSize);
		}

		public static string GetString_Backup_FailedToSendForAnalysis(this IResourceProvider resourceProvider, string details)
		{
			return Format(resourceProvider, "Backup_FailedToSendForAnalysis", details);
		}

		public static string GetString_Backup_FailedToSendToRecipients_Header(this IResourceProvider resourceProvider)
		{
			return Format(resourceProvider, "Backup_FailedToSendToRecipients_Header");
		}

		public static string GetString_Backup_FailedToSendToRecipients_Suggestion(this IResourceProvider resourceProvider)
		{
			return Format(resourceProvider, "Backup_FailedToSendToRecipients_Suggestion");
		}

		public static string GetString_Backup_FailedToSendToRecipients_ReplyDirectoryIsNotConfigured(this IResourceProvider resourceProvider)
		{
			return Format(resourceProvider, "Backup_FailedToSendToRecipients_ReplyDirectoryIsNotConfigured");
		}

		public static string GetString_Backup_FailedToReleaseAsIsFromDrafts_Message(this IResourceProvider resourceProvider)
		{
			return Format(resourceProvider, "Backup_FailedToReleaseAsIsFromDrafts_Message");
		}

		public static string GetString_Backup_FailedToSendClaimNotSpamForAnalysis(this IResourceProvider resourceProvider, string details)
		{
			return Format(resourceProvider, "Backup_FailedToSendClaimNotSpamForAnalysis", details);
		}

		public static string GetString_Backup_FailedToSendToCustomAddresses_Header(this IResourceProvider resourceProvider, string details)
		{
			return Format(resourceProvider, "Backup_FailedToSendToCustomAddresses_Header", details);
		}

		public static string GetString_Backup_DeliverToRecipientsBody(this IResourceProvider resourceProvider, string fromAddress)
		{
			return Format(resourceProvider, "Backup_DeliverToRecipientsBody", fromAddress);
		}

		public static string GetString_Backup_DeliverToRecipientsAttachmentNameWithWholeEmailFormat(this IResourceProvider resourceProvider)
		{
			return Format(resourceProvider, "Backup_DeliverToRecipientsAttachmentNameWithWholeEmailFormat");
		}

		public static string GetString_Backup_DeliverToRecipientsAttachmentNameWithMessageBodyFormat(this IResourceProvider resourceProvider)
		{
			return Format(resourceProvider, "Backup_DeliverToRecipientsAttachmentNameWithMessageBodyFormat");
		}

		public static string GetString_Backup_DeliverToRecipientsAttachmentNameWithMessageAttachmentFormat(this IResourceProvider resourceProvider, string objectName)
		{
			return Format(resourceProvider, "Backup_DeliverToRecipientsAttachmentNameWithMessageAttachmentFormat", objectName);
		}

		static string Format(IResourceProvider resourceProvider, string name, params object[] args)
		{
			// Strings without arguments also pass through string.Format, so any literal brace in
			// the text must be written as {{ or }}. A placeholder numbered beyond the given
			// arguments, such as {1} with a single argument, throws FormatException here.
			return string.Format(resourceProvider.GetString(name), args);
		}
	}
}
