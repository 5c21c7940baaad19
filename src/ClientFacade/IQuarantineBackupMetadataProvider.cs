namespace BackupServices.ClientFacade
{
	/// <summary>
	/// Metadata queries plus the item's stored content.
	/// </summary>
	public interface IQuarantineBackupMetadataProvider : IBackupPresentation
	{
		StoreMetadata GetStoreMetadataById(int metadataId);
	}
}
