/*
 * Deletes the quarantined objects of one installation, in the order the metadata provider
 * enumerates them, until neither the size rule nor the age rule calls for more. Each deletion
 * waits on a new DeletionLimiter and then goes through the product metadata cleaner. The deleted
 * sizes are subtracted from a total that is taken once at the start.
 */
using System;
using BackupServices.ClientFacade;
using Enterprise.Backup;
using Enterprise.Backup.MetadataStore;
using Enterprise.Backup.MetadataStore.MetadataFiltering;
using Enterprise.Common;

namespace BackupServices
{
	public sealed class QuarantineBackupDataPurger : IQuarantineBackupDataPurger
	{
		private readonly IQuarantineBackupMetadataProvider _metadataProvider;
		
		private readonly IProductMetadataCleaner _metadataCleaner;
		
		private readonly ICurrentTimeProvider _currentTimeProvider;
		
		private readonly ISleeper _sleeper;
		
		private readonly MetadataFilteringExpression _metadataFilteringExpression;
		
		private readonly IStoreObjectPropertiesProvider _storeObjectPropertiesProvider;
		
		public QuarantineBackupDataPurger(IQuarantineBackupMetadataProvider metadataProvider, IProductMetadataCleaner metadataCleaner, IStoreObjectPropertiesProvider storeObjectPropertiesProvider,
			ICurrentTimeProvider currentTimeProvider, ISleeper sleeper, Guid instanceId)
		{
			_metadataProvider = metadataProvider;
			_metadataCleaner = metadataCleaner;
			_storeObjectPropertiesProvider = storeObjectPropertiesProvider;
			_currentTimeProvider = currentTimeProvider;
			_sleeper = sleeper;
			
			_metadataFilteringExpression = new BinaryPredicate("InstallationId", BinaryPredicateTypes.Equal, instanceId);
		}
		
		public void PurgeQuarantine(CleaningParameters cleaningParameters)
		{
			ulong deletedObjectsSize = 0;
			var deletionLimiter = new DeletionLimiter(cleaningParameters.MaxDeletionsPerSecond, _currentTimeProvider, _sleeper);
			var briefCollectionSummary = _metadataProvider.GetBriefCollectionSummary(_metadataFilteringExpression);
			ulong totalObjectsSize = briefCollectionSummary.TotalSize;
			
			foreach (var metadata in GetStoreMetadata())
			{
				var metadataProperties = _storeObjectPropertiesProvider.GetMetadataProperties(metadata);
				// The loop stops at the first object that needs no deletion, so objects later in
				// the enumeration are never checked, even old ones.
				if (WasDeletedEnough(totalObjectsSize, cleaningParameters, metadataProperties, deletedObjectsSize))
					break;
				
				deletionLimiter.WaitUntilDeletionIsAllowed();
				_metadataCleaner.DeleteMetadataByProduct(metadata.MetadataId);
				deletedObjectsSize += metadataProperties.Size;
			}
		}
		
		private bool WasDeletedEnough(ulong totalObjectsSize, CleaningParameters cleaningParameters, MetadataProperties metadataProperties, ulong deletedObjectsSize)
		{
			// The size rule aims 20 percent below the optimal size: with an optimal size of 1000,
			// deletion continues while 800 or more remains.
			var optimalStorageSizeIn20PercentsMoreCautiousValue = (ulong)Math.Ceiling(cleaningParameters.OptimalStorageSize * 0.8);
			bool needToDeleteDueToSize = cleaningParameters.UseOptimalStorageSize &&
				optimalStorageSizeIn20PercentsMoreCautiousValue <= totalObjectsSize - deletedObjectsSize;
			bool needToDeleteDueToObjAge =
				cleaningParameters.UseMaxDaysInStorage &&
				cleaningParameters.MaxDaysInStorage <=
					(_currentTimeProvider.GetCurrentUtcTime() - metadataProperties.TimeAdded).TotalDays;
			return !needToDeleteDueToSize && !needToDeleteDueToObjAge;
		}
		
		private System.Collections.Generic.IEnumerable<Metadata> GetStoreMetadata()
		{
			return _metadataProvider.EnumerateMetadata(_metadataFilteringExpression);
		}
	}
}
