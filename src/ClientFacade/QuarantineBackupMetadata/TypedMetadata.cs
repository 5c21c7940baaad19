namespace BackupServices.ClientFacade.QuarantineBackupMetadata
{
	/// <summary>
	/// An item's metadata as typed values.
	/// </summary>
	public sealed class TypedMetadata
	{
		public TypedMetadataPayload Payload { get; set; }
	}

	/// <summary>
	/// The values that describe the quarantined message itself.
	/// </summary>
	public sealed class TypedMetadataPayload
	{
		public string Headers { get; set; }
	}
}
