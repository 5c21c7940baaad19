// Stand-in for the product's configuration (Configuration.SecurityForExchange.Backup), which can't
// be had here: the backup limits as the host sets them.
namespace Configuration.SecurityForExchange.Backup
{
	public interface IBackupConfigurationSubset2
	{
		bool UseMaxDaysSpentInStorage { get; }
		int MaxDaysSpentInStorage { get; }
		bool UseMaxStorageSizeInMegaBytes { get; }
		uint MaxStorageSizeInMegaBytes { get; }
	}

	public sealed class BackupConfigurationSubset : IBackupConfigurationSubset2
	{
		public bool UseMaxDaysSpentInStorage { get; set; }
		public int MaxDaysSpentInStorage { get; set; }
		public bool UseMaxStorageSizeInMegaBytes { get; set; }
		public uint MaxStorageSizeInMegaBytes { get; set; }
	}
}
