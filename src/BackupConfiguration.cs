/*
 * Adapts a settable configuration subset to IBackupConfiguration and exposes the storage age and
 * size limits. Every getter first checks that ConfigurationSubset has been assigned, so it must be
 * set before any property is read. If it is not set, the guard is given the
 * InvalidOperationException that names the property.
 */
using System;
using Configuration.SecurityForExchange.Backup;
using QuarantineBackup.Adapters.LegacyInterop;
using Enterprise.Common;

namespace BackupServices
{
	public sealed class BackupConfiguration : IBackupConfiguration
	{
		public IBackupConfigurationSubset2 ConfigurationSubset { get; set; }

		public bool UseMaxDaysSpentInStorage
		{
			get
			{
				CheckConfigurationSubset("UseMaxDaysSpentInStorage");
				return ConfigurationSubset.UseMaxDaysSpentInStorage;
			}
		}
		
		public int MaxDaysSpentInStorage
		{
			get
			{
				CheckConfigurationSubset("MaxDaysSpentInStorage");
				return ConfigurationSubset.MaxDaysSpentInStorage;
			}
		}
		
		public bool UseMaxStorageSize
		{
			get
			{
				CheckConfigurationSubset("UseMaxStorageSize");
				return ConfigurationSubset.UseMaxStorageSizeInMegaBytes;
			}
		}
		
		public ulong MaxStorageSize
		{
			get
			{
				CheckConfigurationSubset("MaxStorageSize");
				// Converts megabytes to bytes with unsigned 64-bit arithmetic: a 500 MB setting
				// gives 500 * 1024 * 1024 = 524,288,000 bytes.
				return ConfigurationSubset.MaxStorageSizeInMegaBytes * 1024ul * 1024ul;
			}
		}
		
		private void CheckConfigurationSubset(string propertyName)
		{
			Guard.CheckNotNull(ConfigurationSubset, () => new InvalidOperationException("BackupConfiguration.ConfigurationSubset should have been set to non-null value before getting property"+ propertyName +"."));
		}
	}
}
