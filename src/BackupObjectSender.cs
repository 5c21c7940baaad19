/*
 * Mails a quarantined backup object, looked up by metadata id, in one of four ways: for analysis,
 * to its recipients, as a not-spam claim or to custom addresses. Every public method goes through
 * DoWithBackupObject. That method opens the object from a newly created backup browser, runs the
 * send, raises the matching adapter event and disposes the object. A failure it handles is logged
 * and then rethrown through the WCF helper as a HumanReadableException built by that operation's
 * translator.
 */
using System;
using BackupServices.ClientFacade;
using BackupServices.Utilities;
using BusinessRules.Scanning;
using Enterprise.Backup.MetadataStore;
using Enterprise.Common;
using Enterprise.Common.Localizing;
using Enterprise.Common.Logging;
using QuarantineBackup.Adapters.LegacyInterop;
using QuarantineBackup.Adapters.Events;
using Resources.Strings;
using Enterprise.Resources.Strings;

namespace BackupServices
{
	public sealed class BackupObjectSender : IBackupObjectSender
	{
		private readonly IBackupServiceFactory _backupServiceFactory;
		private readonly IBackupObjectMailer _objectMailer;
		private readonly IQuarantineBackupAdaptersEventGenerator _quarantineBackupAdaptersEventGenerator;
		private readonly IResourceProvider _resourceProvider;
		private readonly IComponentLogger _logger;
		
		public BackupObjectSender(IBackupServiceFactory backupServiceFactory, IBackupObjectMailer objectMailer, IQuarantineBackupAdaptersEventGenerator quarantineBackupAdaptersEventGenerator,
			IResourceProvider resourceProvider, IComponentLogger logger)
		{
			_backupServiceFactory = backupServiceFactory;
			_objectMailer = objectMailer;
			_quarantineBackupAdaptersEventGenerator = quarantineBackupAdaptersEventGenerator;
			_resourceProvider = resourceProvider;
			_logger = logger;
		}
		
		public void SendObjectForAnalysis(long metadataId)
		{
			DoWithBackupObject(metadataId, backupObject =>
				{
					_objectMailer.SendForAnalysis(backupObject);
					// The event is raised only after the mailer returns, so a send that throws
					// raises no event.
					_quarantineBackupAdaptersEventGenerator.OnObjectSentForAnalysis((Metadata) backupObject.Metadata);
				}, (exception, humanReadableDetails) => new HumanReadableException(_resourceProvider.GetString_Backup_FailedToSendForAnalysis(humanReadableDetails))
			);
		}

		public void SendObjectToRecipients(long metadataId)
		{
			DoWithBackupObject(metadataId, backupObject =>
			{
				_objectMailer.SendToRecipients(backupObject);
				_quarantineBackupAdaptersEventGenerator.OnObjectSentToRecipients((Metadata) backupObject.Metadata);
			}, delegate (Exception exception, string _)
			{
				string additionalInformation;
				if (exception is ReplyDirectoryNotConfiguredException || exception is System.IO.DirectoryNotFoundException)
				{
					additionalInformation = _resourceProvider.GetString_Backup_FailedToSendToRecipients_ReplyDirectoryIsNotConfigured();
				}
				else if (exception is ReleaseAsIsFromDraftsException)
				{
					additionalInformation = _resourceProvider.GetString_Backup_FailedToReleaseAsIsFromDrafts_Message();
				}
				else
				{
					additionalInformation = _resourceProvider.GetString_Backup_FailedToSendToRecipients_Suggestion();
				}
				return new HumanReadableException(_resourceProvider.GetString_Backup_FailedToSendToRecipients_Header(), additionalInformation, string.Empty);
			});
		}

		public void SendClaimNotSpamObjectForAnalysis(long metadataId, string replyToAddress)
		{
			DoWithBackupObject(metadataId, backupObject =>
				{
					_objectMailer.SendClaimNotSpamObjectForAnalysis(backupObject, replyToAddress);
					_quarantineBackupAdaptersEventGenerator.OnObjectClaimedAsNotSpamSentForAnalysis((Metadata) backupObject.Metadata, replyToAddress);
				}, (exception, humanReadableDetails) => new HumanReadableException(_resourceProvider.GetString_Backup_FailedToSendClaimNotSpamForAnalysis(humanReadableDetails))
			);
		}
		
		public void SendObjectToCustomAddresses(long metadataId, string recipientAddresses, string subject, string itemDescription)
		{
			DoWithBackupObject(metadataId, backupObject =>
				{
					_objectMailer.SendToCustomAddresses(backupObject, recipientAddresses, subject, itemDescription);
					_quarantineBackupAdaptersEventGenerator.OnObjectSentToCustomAddresses((Metadata) backupObject.Metadata, recipientAddresses);
				}, (exception, humanReadableDetails) => new HumanReadableException(_resourceProvider.GetString_Backup_FailedToSendToCustomAddresses_Header(humanReadableDetails))
			);
		}
		
		private IQuarantinedObject GetBackupObject(long objectId)
		{
			// A new browser is created for each lookup; nothing is cached between calls.
			var backupBrowser = _backupServiceFactory.CreateBackupBrowser();
			return backupBrowser.GetObjectById(objectId);
		}
		
		private void DoWithBackupObject(long metadataId, Action<IQuarantinedObject> action, Func<Exception, string, HumanReadableException> exceptionToHumanReadableException)
		{
			ExceptionHandling.CriticalExceptionSafeHandle(() =>
				{
					// The using block disposes the object even when the action throws, before the
					// failure handler runs.
					using (var quarantinedObject = GetBackupObject(metadataId))
					{
						action.Invoke(quarantinedObject);
					}
				}, exception =>
				{
					_logger.WriteException(exception);
					// Only a HumanReadableException passes its message on as details; any other
					// exception, such as an IOException, is logged but yields empty details for
					// the caller.
					var humanReadableDetails = exception is HumanReadableException ? exception.Message : string.Empty;
					ExceptionHandling.ThrowGettingThroughWcfHumanReadableException(exceptionToHumanReadableException.Invoke(exception, humanReadableDetails));
				});
		}
	}
}
