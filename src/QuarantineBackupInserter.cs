using BackupServices.ClientFacade;
using Enterprise.Backup.MetadataStore;
using Enterprise.ObjectStore;

namespace BackupServices
{
	/// <summary>
	/// Inserts metadata asynchronously and copies the object into the persistent store.
	/// </summary>
	internal sealed class QuarantineBackupInserter : IQuarantineBackupInserter
	{
		private readonly IMetadataStoreFacade _metadataStoreFacade;
		private readonly IPersistentStore _persistentStore;
		
		public QuarantineBackupInserter(IMetadataStoreFacade metadataStoreFacade, IPersistentStore persistentStore)
		{
			_metadataStoreFacade = metadataStoreFacade;
			_persistentStore = persistentStore;
		}
		
		public void InsertObject(IStoreObject storeObject, Metadata objectMetadata)
		{
			// The copy runs in the insertion callback, which also disposes storeObject, even when the
			// copy fails, so the caller must not dispose or reuse it.
			_metadataStoreFacade.AsyncMetadataInserter.InsertMetadata(objectMetadata, () =>
				{
					try
					{
						_persistentStore.MakePersistentCopy(storeObject.Id, storeObject.Stream);
					}
					finally
					{
						storeObject.Dispose();
					}
				}, false
			);
		}
	}
}
