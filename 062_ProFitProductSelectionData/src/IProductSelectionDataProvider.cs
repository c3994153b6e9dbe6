/*
 * Declares the source of product selection data: series sort orders by resource key, custom style
 * keys, and a catalog's configurations filtered by hidden state and read groups.
 */
using System.Collections.Generic;

namespace ProFit.ProductSelection.Data
{
	public interface IProductSelectionDataProvider
	{
		IDictionary<string, int> GetMarketingSeriesSortOrders(int catalogId);

		HashSet<string> CustomStyleKeys { get; }

		IReadOnlyList<ProductSelectionConfiguration> GetAllConfigurations(int catalogId, bool includeHidden, List<int> firstReadGroupIds);

		IReadOnlyList<ProductSelectionConfiguration> GetInitialConfigurationGroupings(int catalogId, bool includeHidden, List<int> firstReadGroupIds);
	}
}
