using System;
using Enterprise.Backup.MetadataStore;

namespace BackupServices.ClientFacade.QuarantineBackupMetadata
{
	/// <summary>
	/// Reads the typed values from the item's fields; a missing field gives an empty string.
	/// </summary>
	public sealed class TypedMetadataParser : ITypedMetadataParser
	{
		public TypedMetadata ParseTypedMetadata(StoreMetadata metadata)
		{
			return new TypedMetadata { Payload = new TypedMetadataPayload { Headers = Convert.ToString(((Metadata) metadata)["Headers"]) } };
		}
	}
}
