/*
 * Builds the SQLite-backed product selection data provider from a repository container, and
 * exposes a shared instance that uses NGDataUtils.RepositoryContainer.
 */
using PRINOZO.TeldeLia.DataAccess;
using PRINOZO.Common.DataAccess;
using PRINOZO.Common.ComponentFramework;
using PRINOZO.Common.Logging;

using PRINOZO.Common.Extensions.System;
using ProFit.Framework.Utils;


namespace ProFit.ProductSelection.Data
{
    public class ProductSelectionDataManager
    {
        static ProductSelectionDataManager _common;
        public IProductSelectionDataProvider DataProvider { get; }

        public static ProductSelectionDataManager Common
        {
	        get
	        {
		        // The instance is created on first access; later reads return the same one.
		        return ThreadSafe.LazyInit(ref _common, () => new ProductSelectionDataManager(NGDataUtils.RepositoryContainer));
	        }
        }

        public ProductSelectionDataManager(RepositoryContainer repositoryContainer)
		{
			var connectionProvider = repositoryContainer.GetRepository<IMelverexMasterSQLiteConnectionProvider>();
			var instrumentConfigurationProvider = repositoryContainer.GetRepository<IInstrumentConfigurationProvider>();
			
			
			DataProvider = new SQLiteProductSelectionDataProvider(connectionProvider, instrumentConfigurationProvider);

			
			// Runs only after the provider exists, handing DependencyResolver.ResolveSingle the
			// provider and a logger bound through BindCategory.
			DependencyResolver.ResolveSingle(DataProvider, new object[] { Logger.Common().BindCategory() });
		}
    }

    
}
