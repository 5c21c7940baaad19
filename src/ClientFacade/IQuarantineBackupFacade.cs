using Enterprise.Backup.MetadataStore;

namespace BackupServices.ClientFacade
{
	/// <summary>
	/// The parts of the quarantine backup that the host uses.
	/// </summary>
	public interface IQuarantineBackupFacade
	{
		IQuarantineBackupInserter QuarantineBackupInserter { get; }
		IQuarantineBackupMetadataProvider MetadataProvider { get; }
		IMetadataCleaner MetadataCleaner { get; }
		IQuarantineBackupDataPurger QuarantineBackupDataPurger { get; }
	}
}
