/*
 * A scheduled task that reports how full the backup storage is for one installation. Execute
 * totals the size of objects whose InstallationId equals the configured instance id. It writes a
 * log event only when size limiting is on, the maximum is nonzero and the fill percentage lies in
 * the half-open range from lowest up to, but not including, highest. The message is the injected
 * formatter applied to the percentage, followed by a localized explanation that gives the current
 * and maximum sizes in whole megabytes.
 */
using System;
using System.Globalization;
using Enterprise.Backup.MetadataStore;
using Enterprise.Backup.MetadataStore.MetadataFiltering;
using Enterprise.Common;
using Enterprise.Common.Localizing;
using Enterprise.Common.Logging;
using Enterprise.Common.Scheduling;
using Enterprise.Resources.Strings;
using Enterprise.Scheduling;
using Resources.Strings;
using BackupServices.ClientFacade;
using QuarantineBackup.Adapters.LegacyInterop;

namespace BackupServices
{
	public sealed class BackupFullnessReporter : ITask
	{
		private readonly IBackupPresentation _backupPresentation;
		private readonly IBackupConfiguration _backupConfiguration;
		private readonly IComponentLogger<BackupStoreEvent> _target;
		private readonly IResourceProvider _resourceProvider;
		private readonly BackupStoreEvent _reportedEvent;
		private readonly Func<string, string> _getReportedMessage;
		private readonly uint _lowestReportableFillPercentage;
		private readonly uint _highestReportableFillPercentage;
		private readonly Guid _instanceId;
		
		public BackupFullnessReporter(IBackupPresentation backupPresentation, IBackupConfiguration backupConfiguration, IComponentLogger<BackupStoreEvent> target, IResourceProvider resourceProvider,
			BackupStoreEvent reportedEvent, Func<string, string> getReportedMessage, uint lowestReportableFillPercentage, uint highestReportableFillPercentage, Guid instanceId)
		{
			// The interval must not be empty: equal bounds would mean the half-open test in
			// IsBackupSizeReportable could never pass.
			Guard.CheckTrue(lowestReportableFillPercentage < highestReportableFillPercentage, "Inconsistent values for reportable fill percentage interval.");
			
			_backupPresentation = backupPresentation;
			_backupConfiguration = backupConfiguration;
			_target = target;
			_resourceProvider = resourceProvider;
			
			_reportedEvent = reportedEvent;
			_getReportedMessage = getReportedMessage;
			
			_lowestReportableFillPercentage = lowestReportableFillPercentage;
			_highestReportableFillPercentage = highestReportableFillPercentage;
			
			_instanceId = instanceId;
		}
		
		public void Execute(TaskStartReason taskStartReason)
		{
			var instanceCriteriaPredicate = new BinaryPredicate("InstallationId", BinaryPredicateTypes.Equal, _instanceId);
			ulong objectsCategorySize = _backupPresentation.GetBriefCollectionSummary(instanceCriteriaPredicate).TotalSize;
			if (!IsBackupSizeReportable(objectsCategorySize))
				return;
			
			string decisionExplanation = ExplainDecision(objectsCategorySize);
			// The percentage is an integer and is truncated: 950 MB used of a 1000 MB maximum
			// gives 95.
			ulong usedPercentage = objectsCategorySize * 100 / _backupConfiguration.MaxStorageSize;
			_target.Write(_getReportedMessage.Invoke(usedPercentage.ToString(CultureInfo.InvariantCulture)) + decisionExplanation, _reportedEvent);
		}
		
		/// <summary>
		/// Abort is a no-op; a single Execute call runs to completion.
		/// </summary>
		public void TryAbort()
		{
		}
		
		private bool IsBackupSizeReportable(ulong backupSize)
		{
			var maxStorageSize = _backupConfiguration.MaxStorageSize;
			if (maxStorageSize == 0 || !_backupConfiguration.UseMaxStorageSize)
				return false;
			
			// With bounds 80 and 90, a storage that is 85 percent full is reported, and one that
			// is exactly 90 percent full is not.
			ulong usedPercentage = backupSize * 100 / maxStorageSize;
			return _lowestReportableFillPercentage <= usedPercentage && usedPercentage < _highestReportableFillPercentage;
		}
		
		private string ExplainDecision(ulong curentBackupSize)
		{
			// Both sizes are shown as whole megabytes, truncated and formatted with the invariant
			// culture, so 1.9 MB appears as 1.
			var megaBytesInBackup = (curentBackupSize / (1024 * 1024)).ToString(CultureInfo.InvariantCulture);
			var maxBackupSize = (_backupConfiguration.MaxStorageSize / (1024 * 1024)).ToString(CultureInfo.InvariantCulture);
			return _resourceProvider.GetString_Backup_FullnessDecisionExplanation(megaBytesInBackup, maxBackupSize);
		}
	}
}
