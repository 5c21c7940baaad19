namespace BackupServices.ClientFacade
{
	/// <summary>
	/// Deletes items until the store is within the given limits.
	/// </summary>
	public interface IQuarantineBackupDataPurger
	{
		void PurgeQuarantine(CleaningParameters cleaningParameters);
	}
}
