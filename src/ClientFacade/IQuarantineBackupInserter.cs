using Enterprise.Backup.MetadataStore;
using Enterprise.ObjectStore;

namespace BackupServices.ClientFacade
{
	/// <summary>
	/// Puts an item and its metadata into the store.
	/// </summary>
	public interface IQuarantineBackupInserter
	{
		void InsertObject(IStoreObject storeObject, Metadata objectMetadata);
	}
}
