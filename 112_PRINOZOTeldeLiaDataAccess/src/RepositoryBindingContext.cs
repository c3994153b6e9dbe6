using PRINOZO.Common.ComponentFramework.Data;

namespace PRINOZO.Common.DataAccess
{
    /// <summary>
    /// What the repository providers and data providers are created for: the data path their
    /// databases lie under and, where it matters, the catalog.
    /// </summary>
    public class RepositoryBindingContext
    {
        public RepositoryBindingContext(ICommonDataPath commonDataPath, int? catalogId = null)
        {
            CommonDataPath = commonDataPath;
            CatalogId = catalogId;
        }

        public ICommonDataPath CommonDataPath { get; }

        public int? CatalogId { get; }
    }
}
