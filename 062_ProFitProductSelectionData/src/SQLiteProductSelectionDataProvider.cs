/*
 * Supplies product selection configurations for a catalog by combining sort orders from a SQLite
 * master database with configurations from MarketedHearingAidConfigurationFactory.
 * GetAllConfigurations filters the configurations, assigns receiver types, adds SIRECT_3 copies
 * and sorts the result. It caches two arrays, one with hidden entries and one without, keyed by
 * catalog id and the joined read group ids. GetInitialConfigurationGroupings reduces that list to
 * one entry per product and style, and each rebuild also refreshes CustomStyleKeys.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using PRINOZO.Common.Logging;
using PRINOZO.TeldeLia.Definition.ProductStructures;
using PRINOZO.TeldeLia.DataAccess;
using PRINOZO.TeldeLia.DataAccess.SQLite.ConnectionProvider;

namespace ProFit.ProductSelection.Data
{
	public class SQLiteProductSelectionDataProvider : SQLiteDataProviderBase, IProductSelectionDataProvider
	{
		private readonly IMelverexMasterSQLiteConnectionProvider _connectionProvider;
		private readonly IInstrumentConfigurationProvider _instrumentConfigurationProvider;

		public SQLiteProductSelectionDataProvider(IMelverexMasterSQLiteConnectionProvider connectionProvider, IInstrumentConfigurationProvider instrumentConfigurationProvider)
		{
			_connectionProvider = connectionProvider;
			_instrumentConfigurationProvider = instrumentConfigurationProvider;
		}



		protected override ISQLiteConnectionProvider ConnectionProvider => _connectionProvider;



		/// <summary>
		/// Together with _cachedFirstReadGroupIds, this records which inputs both cached arrays
		/// belong to; -1 means nothing has been built yet.
		/// </summary>
		private int _cachedCatalogId = -1;
		private string _cachedFirstReadGroupIds;
		private ProductSelectionConfiguration[] _cachedConfigurationsWithHidden;
		private ProductSelectionConfiguration[] _cachedConfigurationsWithoutHidden;



		private class StyleSortOrder
		{
			public string CATResourceKey { get; set; }

			public int SortOrder { get; set; }
		}

		public IDictionary<string, int> GetMarketingSeriesSortOrders(int catalogId)
		{
			// Reads the series keys and sort orders for configurations whose catalog matches
			// AID_STORAGE_CATALOG_ID and whose hearing aid configuration has IS_PICCOLO set.
			var styleSortMappings = ExecuteQuery<StyleSortOrder>(@"
				SELECT DISTINCT MMS.CAT_RESOURCE_KEY AS CatResourceKey, 
					MMS.SORT_ORDER AS SortOrder
				FROM MARKETED_HEARING_AID_CONFIGURATION MHAC
					INNER JOIN HEARING_AID_CONFIGURATION HAC ON MHAC.HEARING_AID_CONFIGURATION_ID = HAC.ID      
					INNER JOIN CATALOG ON MHAC.CATALOG_ID = CATALOG.ID
					INNER JOIN MASTER_MARKETING_LINE MML ON MHAC.MASTER_MARKETING_LINE_ID = MML.ID
					INNER JOIN MASTER_MARKETING_SERIES MMS ON MML.MASTER_MARKETING_SERIES_ID = MMS.ID
				WHERE CATALOG.AID_STORAGE_CATALOG_ID = ?
				  AND HAC.IS_PICCOLO = 1
			", catalogId);

			var result = new Dictionary<string, int>();

			// Rows with a null key are dropped. If a key arrives twice, for example (K,3) then
			// (K,5), the later row wins and K maps to 5.
			foreach (var mapping in styleSortMappings)
			{
				if (mapping.CATResourceKey != null)
				{
					result[mapping.CATResourceKey] = mapping.SortOrder;
				}
			}

			return result;
		}

		/// <summary>
		/// Null until GetAllConfigurations first builds a list; after that it holds the custom-type
		/// style keys from the most recently built list, whichever visibility was requested.
		/// </summary>
		public HashSet<string> CustomStyleKeys { get; private set; }

		public IReadOnlyList<ProductSelectionConfiguration> GetAllConfigurations(int catalogId, bool includeHidden, List<int> firstReadGroupIds)
		{
			// If not the same catalog, assume the cache is stale and reset it.
			var firstReadGroupIdsJoined = firstReadGroupIds == null ? null : string.Join(",", firstReadGroupIds);
			// The cache key joins the ids with commas, so [3,7] becomes "3,7". A null list gives
			// null and an empty list gives "", so they count as different keys, and reordering the
			// ids also clears the cache.
			if (_cachedCatalogId != catalogId || _cachedFirstReadGroupIds != firstReadGroupIdsJoined)
			{
				// Invalidate the cache for both with and without the hidden configurations.
				_cachedConfigurationsWithHidden = null;
				_cachedConfigurationsWithoutHidden = null;
			}

			// Here, we build the cache lazily trying both with and without removing hidden configurations.
			if (includeHidden && _cachedConfigurationsWithHidden == null ||
				!includeHidden && _cachedConfigurationsWithoutHidden == null)
			{
				// Get the sort orders from the database.  The configuration provider's results are not sorted by series.
				var seriesSortOrderByCatResourceKey = GetMarketingSeriesSortOrders(catalogId);

				var firstReadGroupIdSet = firstReadGroupIds?.ToHashSet();

				// Get the configurations from the provider.
				var marketedHearingAidConfigurations = MarketedHearingAidConfigurationFactory.Common.GetAllMarketingConfigurationsForCatalog(
					catalogId,
					_instrumentConfigurationProvider);

				// Create a list to track our configurations.
				var result = new List<ProductSelectionConfiguration>(marketedHearingAidConfigurations.Count);

				// Iterate through all the results.
				foreach (var marketedHearingAidConfiguration in marketedHearingAidConfigurations)
				{
					// Skip snapfit
					if (marketedHearingAidConfiguration.ProductProfile.Equals("SnapFit 2.0", StringComparison.InvariantCultureIgnoreCase)) {
						continue;
					}

					// Without hidden entries, a configuration tied to a first read group is kept
					// only if that id was passed in. Configurations with no group are always kept,
					// and a null id list drops every grouped one.
					if (!includeHidden)
					{
						if (marketedHearingAidConfiguration.FirstReadGroupId != null)
						{
							if (firstReadGroupIdSet == null || !firstReadGroupIdSet.Contains(marketedHearingAidConfiguration.FirstReadGroupId.Value))
							{
								continue;
							}
						}
					}

					RICReceiverType ricReceiverType;
					// Only PRIMAX_PLATFORM configurations get a real receiver type: an exact RIC
					// or SIRECT_3 value maps directly, and any other value maps to RIC_3.
					if (marketedHearingAidConfiguration.ShellCode == ShellCode.PRIMAX_PLATFORM)
					{
						if (marketedHearingAidConfiguration.AllowedRicReceiverTypes == AllowedRicReceiverTypes.RIC)
						{
							ricReceiverType = RICReceiverType.RIC;
						}
						else if(marketedHearingAidConfiguration.AllowedRicReceiverTypes == AllowedRicReceiverTypes.SIRECT_3)
						{
							ricReceiverType = RICReceiverType.SIRECT_3;
                        }
                        else
                        {
							ricReceiverType = RICReceiverType.RIC_3;
						}
					}
                    else
                    {
						ricReceiverType = RICReceiverType.None; //Not set AND not used... won't be used here since PortableIndicator is set in the above query as a filter.
					}

					// grab the sort order for this series.  Since these are computed, many won't have an entry.
					var sortOrder = int.MaxValue;
					// Series with no row from the sort order query keep int.MaxValue. The value is
					// stored on the configuration, but the sort below does not read it.
					if (seriesSortOrderByCatResourceKey.ContainsKey(marketedHearingAidConfiguration.MarketedProductSeriesStringKey))
						sortOrder = seriesSortOrderByCatResourceKey[marketedHearingAidConfiguration.MarketedProductSeriesStringKey];

					// Add it to the list.
					result.Add(new ProductSelectionConfiguration(marketedHearingAidConfiguration, ricReceiverType, sortOrder));
				}


				// Collect up all the custom styles.
				var styleKeys = result
					.Where(c => c.MarketedHearingAidConfiguration.ProductType == ProductType.Custom)
					.Select(c => c.MarketedStyleUntranslatedKey);
				CustomStyleKeys = new HashSet<string>(styleKeys);


				// Each PRIMAX_PLATFORM configuration that allows both RIC_3 and SIRECT_3 gets a
				// second entry. The original keeps the type chosen above and the clone is set to
				// SIRECT_3, so the list can hold more entries than the factory returned.
				var twinMicroConfigurations = result.Where(c => c.MarketedHearingAidConfiguration.ShellCode == ShellCode.PRIMAX_PLATFORM && c.MarketedHearingAidConfiguration.AllowedRicReceiverTypes.HasFlag(AllowedRicReceiverTypes.RIC_3) && c.MarketedHearingAidConfiguration.AllowedRicReceiverTypes.HasFlag(AllowedRicReceiverTypes.SIRECT_3)).ToArray();

				var result2 = new List<ProductSelectionConfiguration>(result);
				foreach (var twinMicroConfiguration in twinMicroConfigurations)
				{
					var twinMicroRicConfiguration = twinMicroConfiguration.Clone();
					twinMicroRicConfiguration.RICReceiverType = RICReceiverType.SIRECT_3;
					result2.Add(twinMicroRicConfiguration);
				}

				result = result2;

				// Sort the list using our configuration sorter.
				result.Sort(new ProductSorter());

				// Cache the result.
				if (includeHidden)
				{
					_cachedConfigurationsWithHidden = result.ToArray();
				}
				else
				{
					_cachedConfigurationsWithoutHidden = result.ToArray();
				}
				// Track the catalog ID for this cache.
				_cachedCatalogId = catalogId;
				_cachedFirstReadGroupIds = firstReadGroupIdsJoined;
			}

			// Return from the cache.
			if (includeHidden)
			{
				// Callers get the cached array itself, so repeated calls with the same inputs
				// return the same instance.
				return _cachedConfigurationsWithHidden;
			}
			else
			{
				return _cachedConfigurationsWithoutHidden;
			}
		}



		/// <summary>
		/// Groups the sorted list by item text joined with style text and keeps the first member of
		/// each group, so a SIRECT_3 clone and its original collapse into one entry. The groups
		/// follow the order of their first members.
		/// </summary>
		public IReadOnlyList<ProductSelectionConfiguration> GetInitialConfigurationGroupings(int catalogId, bool includeHidden, List<int> firstReadGroupIds)
		{
			return GetAllConfigurations(catalogId, includeHidden, firstReadGroupIds)
				.GroupBy(c => (c.ProductItemText + c.MarketedStyle), (productStyle, group) => group.First()).ToList();
		}
	}

	/// <summary>
	/// Compares only the wrapped MarketedHearingAidConfiguration, using
	/// MarketedHearingAidConfigurationSorter, so a clone and its original compare through the same
	/// object.
	/// </summary>
	class ProductSorter : IComparer<ProductSelectionConfiguration>
	{
		private readonly MarketedHearingAidConfigurationSorter _configurationSorter = new MarketedHearingAidConfigurationSorter();

		public int Compare(ProductSelectionConfiguration x, ProductSelectionConfiguration y)
		{
			return _configurationSorter.Compare(x.MarketedHearingAidConfiguration, y.MarketedHearingAidConfiguration);
		}
	}
}
