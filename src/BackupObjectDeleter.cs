/*
 * Deletes one backup object by metadata id by passing the id straight to the injected metadata
 * cleaner.
 */
using BackupServices.ClientFacade;
using Enterprise.Backup.MetadataStore;

namespace BackupServices
{
	public sealed class BackupObjectDeleter : IBackupObjectDeleter
	{
		private readonly IMetadataCleaner _metadataCleaner;
		
		public BackupObjectDeleter(IMetadataCleaner metadataCleaner)
		{
			_metadataCleaner = metadataCleaner;
		}
		
		public void DeleteMetadata(long metadataId)
		{
			_metadataCleaner.DeleteMetadata(metadataId);
		}
	}
}
