namespace BackupServices.ClientFacade.QuarantineBackupMetadata
{
	/// <summary>
	/// What part of a message an item is; the item's "Type" field holds the member's name.
	/// </summary>
	public enum MetadataType
	{
		Draft,
		Body,
		Attachment
	}
}
