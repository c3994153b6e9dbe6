using PRINOZO.Common.ComponentFramework.Data;
using PRINOZO.Common.DataAccess;
using PRINOZO.VirtualFitting.DataAccess;

namespace PRINOZO.App.Resources.Images
{
    /// <summary>
    /// The product pictures of a data access bundle: one image per side in each picture set.
    /// </summary>
    public class ProductImages
    {
        private readonly IProductResourceDataProvider _productResourceDataProvider;

        public ProductImages(RepositoryContainer repositoryContainer)
        {
            _productResourceDataProvider = repositoryContainer.GetRepository<IProductResourceDataProvider>();
        }

        /// <summary>
        /// Gets the encoded image of the given side in the picture set, or null.
        /// </summary>
        public byte[] GetProductImageBytes(int imageSetId, Side side)
        {
            return _productResourceDataProvider.GetProductImageBytes(imageSetId, side);
        }
    }
}
