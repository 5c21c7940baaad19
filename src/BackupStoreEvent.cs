/*
 * Lists the two backup store capacity events: almost full (0) and full (1).
 */
namespace BackupServices
{
	public enum BackupStoreEvent
	{
		StoreAlmostFull=0,
		StoreFull=1
	}
}
