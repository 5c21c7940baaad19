/*
 * A scheduled task that, on each run, gets a new backup cleaner from the factory and has it delete
 * superfluous objects.
 */
using Enterprise.Common;
using Enterprise.Common.Scheduling;
using Enterprise.Scheduling;
using QuarantineBackup.Adapters.LegacyInterop;

namespace BackupServices
{
	public sealed class BackupCleaner : ITask
	{
		private readonly IBackupServiceFactory _backupFactory;
		
		public BackupCleaner(IBackupServiceFactory backupFactory)
		{
			_backupFactory = backupFactory;
		}
		
		public void Execute(TaskStartReason taskStartReason)
		{
			var backupCleaner = _backupFactory.CreateBackupCleaner();
			backupCleaner.DeleteSuperfluousObjects();
		}
		
		/// <summary>
		/// Abort does nothing here, so a cleanup that has already started is not interrupted by
		/// this task.
		/// </summary>
		public void TryAbort()
		{
		}
	}
}
