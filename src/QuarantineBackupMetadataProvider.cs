/*
 * Passes metadata queries through to the underlying metadata provider and adds one lookup that
 * pairs a record with its stored content. GetStoreMetadataById reads the metadata, resolves its
 * store object id through the properties provider and opens that object for reading in the
 * persistent store.
 */
using Enterprise.Backup;
using Enterprise.Backup.MetadataStore;
using Enterprise.Backup.MetadataStore.MetadataFiltering;
using Enterprise.ObjectStore;
using BackupServices.ClientFacade;

namespace BackupServices
{
	internal sealed class QuarantineBackupMetadataProvider : IQuarantineBackupMetadataProvider, IMetadataProvider
	{
		private readonly IMetadataProvider _metadataProvider;
		
		private readonly IStoreObjectPropertiesProvider _storeObjectPropertiesProvider;
		
		private readonly IPersistentStore _store;
		
		public QuarantineBackupMetadataProvider(IMetadataProvider metadataProvider, IStoreObjectPropertiesProvider storeObjectPropertiesProvider, IPersistentStore store)
		{
			_metadataProvider = metadataProvider;
			_storeObjectPropertiesProvider = storeObjectPropertiesProvider;
			_store = store;
		}
		
		public Metadata GetMetadataById(long metadataId)
		{
			return _metadataProvider.GetMetadataById(metadataId);
		}
		
		public MetadataProvidingResult GetMetadata(MetadataProvidingCriteria metadataProvidingCriteria)
		{
			return _metadataProvider.GetMetadata(metadataProvidingCriteria);
		}
		
		public StatisticsCalculationResult[] CalculateStatistics(StatisticsCalculationParameters parameters)
		{
			return _metadataProvider.CalculateStatistics(parameters);
		}
		
		public StoreMetadata GetStoreMetadataById(int metadataId)
		{
			// The int id widens to long for the lookup, and the returned StoreMetadata holds
			// whatever OpenForRead returned, together with the record.
			var metadata = _metadataProvider.GetMetadataById(metadataId);
			return new StoreMetadata(_store.OpenForRead(_storeObjectPropertiesProvider.GetMetadataProperties(metadata).StoreObjectId), metadata);
		}
	}
}
