namespace BackupServices.ClientFacade
{
	/// <summary>
	/// The limits a purge works to, in bytes and days, and its deletion rate.
	/// </summary>
	public sealed class CleaningParameters
	{
		public bool UseOptimalStorageSize { get; set; }
		public ulong OptimalStorageSize { get; set; }
		public bool UseMaxDaysInStorage { get; set; }
		public int MaxDaysInStorage { get; set; }
		public uint MaxDeletionsPerSecond { get; set; }
	}
}
