using Enterprise.Backup.MetadataStore;

namespace BackupServices.ClientFacade
{
	/// <summary>
	/// The metadata of the store as it is shown and measured.
	/// </summary>
	public interface IBackupPresentation : IMetadataProvider
	{
	}
}
