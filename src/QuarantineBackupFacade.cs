/*
 * Exposes the quarantine backup services of a container that it builds and configures in its own
 * constructor. The properties pass straight through to that container. MetadataCleaner is the
 * event-raising decorator, seen here only as IMetadataCleaner, so deletions made through it are
 * reported as deletions by the user.
 */
using System;
using BackupServices.ClientFacade;
using Enterprise.Backup;
using Enterprise.Backup.Events;
using Enterprise.Backup.MetadataStore;
using Enterprise.Common;
using Enterprise.ObjectStore;

namespace BackupServices
{
	public sealed class QuarantineBackupFacade : IQuarantineBackupFacade
	{
		private readonly QuarantineBackupContainer _quarantineBackupContainer;
		
		public QuarantineBackupFacade(IMetadataStoreFacade metadataStoreFacade, IPersistentStore persistentStore, IStoreObjectPropertiesProvider storeObjectPropertiesProvider,
			ICurrentTimeProvider currentTimeProvider, Guid instanceId, QuarantineBackupEventManager backupEventManager)
		{
			_quarantineBackupContainer = new QuarantineBackupContainer(metadataStoreFacade, persistentStore, storeObjectPropertiesProvider, currentTimeProvider, instanceId, backupEventManager);
			// Configure runs before any property can be read, so the inserter, the provider and
			// the purger have all been created by the time construction finishes.
			_quarantineBackupContainer.Configure();
		}
		
		public IQuarantineBackupInserter QuarantineBackupInserter
		{
			get { return _quarantineBackupContainer.QuarantineBackupInserter; }
		}
		
		public IQuarantineBackupMetadataProvider MetadataProvider
		{
			get { return _quarantineBackupContainer.QuarantineBackupMetadataProvider; }
		}
		
		public IMetadataCleaner MetadataCleaner
		{
			get { return _quarantineBackupContainer.MetadataCleaner; }
		}

		public IQuarantineBackupDataPurger QuarantineBackupDataPurger
		{
			get { return _quarantineBackupContainer.QuarantineBackupDataPurger; }
		}
	}
}
