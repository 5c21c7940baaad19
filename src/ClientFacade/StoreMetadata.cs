using System.IO;
using Enterprise.Backup.MetadataStore;

namespace BackupServices.ClientFacade
{
	/// <summary>
	/// An item's metadata together with a read stream onto its stored content.
	/// </summary>
	public sealed class StoreMetadata
	{
		public StoreMetadata(Stream stream, Metadata metadata)
		{
			Stream = stream;
			Metadata = metadata;
		}

		public Stream Stream { get; private set; }

		public Metadata Metadata { get; private set; }

		public static explicit operator Metadata(StoreMetadata storeMetadata)
		{
			return storeMetadata.Metadata;
		}
	}
}
