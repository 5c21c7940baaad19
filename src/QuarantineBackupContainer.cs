/*
 * Builds and holds the quarantine backup services that share one metadata store, persistent store
 * and event manager. The constructor wraps the store's metadata cleaner in a decorator; as each
 * record is deleted, the decorator removes the stored object and raises a user or product deletion
 * event. Configure must run next to create the inserter, the metadata provider and the purger. It
 * keeps any of these that is already set and always builds a new purger that uses the shared
 * sleeper.
 */
using System;
using Enterprise.Backup;
using Enterprise.Backup.Events;
using Enterprise.Backup.MetadataStore;
using Enterprise.Common;
using Enterprise.ObjectStore;
using BackupServices.ClientFacade;

namespace BackupServices
{
	public sealed class QuarantineBackupContainer
	{
		public IQuarantineBackupInserter QuarantineBackupInserter { [return: NullIsOk] get; private set; }
		
		public IQuarantineBackupMetadataProvider QuarantineBackupMetadataProvider { [return: NullIsOk] get; private set; }
		
		public IProductMetadataCleaner MetadataCleaner { get; }
		
		public QuarantineBackupDataPurger QuarantineBackupDataPurger { get; private set; }
		
		private readonly IPersistentStore _persistentStore;
		
		private readonly IStoreObjectPropertiesProvider _storeObjectPropertiesProvider;
		
		private readonly Guid _instanceId;
		
		private readonly IMetadataStoreFacade _metadataStoreFacade;
		
		private readonly ICurrentTimeProvider _currentTimeProvider;
		
		private QuarantineBackupEventManager _quarantineBackupEventManager;
		
		private ISleeper _sleeper;
		
		public QuarantineBackupContainer(IMetadataStoreFacade metadataStoreFacade, IPersistentStore persistentStore, IStoreObjectPropertiesProvider storeObjectPropertiesProvider,
			ICurrentTimeProvider currentTimeProvider, Guid instanceId, QuarantineBackupEventManager backupEventManager)
		{
			_persistentStore = persistentStore;
			_storeObjectPropertiesProvider = storeObjectPropertiesProvider;
			_currentTimeProvider = currentTimeProvider;
			_metadataStoreFacade = metadataStoreFacade;
			_instanceId = instanceId;
			// A null event manager is replaced here, before the decorator captures it, so the
			// decorator always has one.
			_quarantineBackupEventManager = backupEventManager ?? new QuarantineBackupEventManager();
			MetadataCleaner = new RaisingEventsMetadataCleanerDecorator(metadataStoreFacade.MetadataCleaner, metadataStoreFacade.MetadataProvider, persistentStore, storeObjectPropertiesProvider, _quarantineBackupEventManager);
		}
		
		public void Configure()
		{
			// The sleeper is created once and reused by every purger that Configure builds.
			_sleeper = _sleeper ?? new Sleeper();
			_quarantineBackupEventManager = _quarantineBackupEventManager ?? new QuarantineBackupEventManager();
			QuarantineBackupInserter = QuarantineBackupInserter ?? new QuarantineBackupInserter(_metadataStoreFacade, _persistentStore);
			QuarantineBackupMetadataProvider = QuarantineBackupMetadataProvider ?? new QuarantineBackupMetadataProvider(_metadataStoreFacade.MetadataProvider, _storeObjectPropertiesProvider, _persistentStore);
			QuarantineBackupDataPurger = new QuarantineBackupDataPurger(QuarantineBackupMetadataProvider, MetadataCleaner, _storeObjectPropertiesProvider, _currentTimeProvider, _sleeper, _instanceId);
		}
		
		/// <summary>
		/// Deletes metadata through the wrapped cleaner and passes it a callback for the id; that
		/// callback removes the stored object and raises the deletion event.
		/// </summary>
		private sealed class RaisingEventsMetadataCleanerDecorator : IProductMetadataCleaner, IMetadataCleaner
		{
			private readonly IMetadataCleaner _metadataCleaner;
			
			private readonly IMetadataProvider _metadataProvider;
			
			private readonly IStoreObjectPropertiesProvider _storeObjectPropertiesProvider;
			
			private readonly QuarantineBackupEventManager _backupEventManager;
			
			private readonly IPersistentStore _persistentStore;
			
			public RaisingEventsMetadataCleanerDecorator(IMetadataCleaner metadataCleaner, IMetadataProvider metadataProvider, IPersistentStore persistentStore,
				IStoreObjectPropertiesProvider storeObjectPropertiesProvider, QuarantineBackupEventManager backupEventManager)
			{
				_metadataCleaner = metadataCleaner;
				_metadataProvider = metadataProvider;
				_persistentStore = persistentStore;
				_storeObjectPropertiesProvider = storeObjectPropertiesProvider;
				_backupEventManager = backupEventManager;
			}
			
			public void DeleteMetadataByProduct(long metadataId)
			{
				// Deletions started by the product raise the product deletion event.
				_metadataCleaner.DeleteMetadata(metadataId, () => OnMetadataDeleting(metadataId, false));
			}
			
			/// <summary>
			/// Deletions made through the plain IMetadataCleaner interface are always reported as
			/// deleted by the user.
			/// </summary>
			public void DeleteMetadata(long metadataId, Action onMetadataDeleting)
			{
				_metadataCleaner.DeleteMetadata(metadataId, () => OnMetadataDeleting(metadataId, true));
			}
			
			public void DeleteFilteredMetadata(Enterprise.Backup.MetadataStore.MetadataFiltering.MetadataFilteringExpression metadataFilteringExpression)
			{
				// Filtered deletion passes no callback, so this decorator removes no stored
				// objects and raises no events for it.
				_metadataCleaner.DeleteFilteredMetadata(metadataFilteringExpression);
			}
			
			private void OnMetadataDeleting(long metadataId, bool isDeletedByUser)
			{
				// The metadata is read again by id so that its store object id can be found and
				// the record can be carried into the event.
				var metadata = _metadataProvider.GetMetadataById(metadataId);
				_persistentStore.DeleteObject(_storeObjectPropertiesProvider.GetMetadataProperties(metadata).StoreObjectId);
				if (isDeletedByUser)
					_backupEventManager.OnObjectDeletedByUser(metadata);
				else
					_backupEventManager.OnObjectDeletedByProduct(metadata);
			}
		}
	}
}
