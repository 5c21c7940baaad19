namespace BackupServices.ClientFacade.QuarantineBackupMetadata
{
	/// <summary>
	/// Reads an item's metadata into typed values.
	/// </summary>
	public interface ITypedMetadataParser
	{
		TypedMetadata ParseTypedMetadata(StoreMetadata metadata);
	}
}
