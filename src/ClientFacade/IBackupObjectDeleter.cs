namespace BackupServices.ClientFacade
{
	/// <summary>
	/// Deletes a stored item at the user's request.
	/// </summary>
	public interface IBackupObjectDeleter
	{
		void DeleteMetadata(long metadataId);
	}
}
