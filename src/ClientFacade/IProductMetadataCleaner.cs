using Enterprise.Backup.MetadataStore;

namespace BackupServices.ClientFacade
{
	/// <summary>
	/// A metadata cleaner that can also report a deletion as made by the product.
	/// </summary>
	public interface IProductMetadataCleaner : IMetadataCleaner
	{
		void DeleteMetadataByProduct(long metadataId);
	}
}
