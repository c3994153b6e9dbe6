/*
 * Adds catalog and marketing data to a hearing-aid configuration: catalog id and name, brand,
 * marketing line, string keys for the product, series and style names, the untranslated Zenrovio
 * names, flags for fitting and manufacturing availability, and sort orders. FirstReadGroupId is
 * the only nullable member.
 */
using PRINOZO.Common.ComponentFramework.Data;

namespace PRINOZO.TeldeLia.Definition.ProductStructures
{
    public interface IMarketedHearingAidConfiguration : IHearingAidConfiguration
    {
        int CatalogId { get; }

        string CatalogName { get; }

        Brand Brand { get; }

        int MasterMarketingLineId { get; }

        string MarketedProductNameStringKey { get; }

        string MarketedProductSeriesStringKey { get; }

        string MarketedStyleStringKey { get; }

        string UntranslatedZenrovioMarketingLine { get; }

        string UntranslatedZenrovioMarketingSeries { get; }

        bool AvailableForFittingProductSelection { get; }

        bool AvailableForManufacturingNewOrders { get; }

        bool AvailableForManufacturingRemakeOrRepair { get; }

        bool IncludeInAutoMatrixSelection { get; }

        int? FirstReadGroupId { get; }

        int MarketedProductSeriesSortOrder { get; }

        int MarketedProductLineSortOrder { get; }

        int LegacyProductLineIncludeId { get; }
    }
}
