/*
 * Flattens a marketed hearing aid configuration into a single object with settable properties. It
 * combines configuration, circuit configuration, program, product, catalog, marketing-line and
 * legacy sort values, with regions grouping them by those labels. Every property carries
 * UsedImplicitly, so JetBrains analysis does not report the setters as unused. Each property
 * starts at its type's default except Tier, which starts as an empty string.
 */
using System;
using PRINOZO.Common.DataAccess;
using PRINOZO.Common.Definition.FirmwareStructures;
using PRINOZO.TeldeLia.Definition.ProductStructures;
using JetBrains.Annotations;

namespace PRINOZO.TeldeLia.DataAccess
{
    public class MarketedHearingAidConfigurationDataResult
    {
        [UsedImplicitly]
        public int HearingAidConfigurationId { get; set; }
        [UsedImplicitly]
        public string ProductProfile { get; set; }
        [UsedImplicitly]
        public int StyleId { get; set; }

        #region HAConfig Variables

        /// <summary>
        /// Output and gain are integers, while MatrixPowerLevel below is held as text.
        /// </summary>
        [UsedImplicitly]
        public int MatrixOutput { get; set; }
        [UsedImplicitly]
        public int MatrixGain { get; set; }
        [UsedImplicitly]
        public string MatrixPowerLevel { get; set; }
        [UsedImplicitly]
        public int LegacyCircuitFeaturePackageId { get; set; }
        [UsedImplicitly]
        public int ConnectivityCapabilitiesId { get; set; }
        [UsedImplicitly]
        public bool IsRechargeable { get; set; }
        [UsedImplicitly]
        public int LegacyProductFamilyId { get; set; }
        [UsedImplicitly]
        public int LegacyDesignGroupId { get; set; }

        #endregion

        #region CircuitConfiguration Variables

        /// <summary>
        /// Most circuit configuration values are integer IDs or boolean capability flags.
        /// AllowedRicReceiverTypes is a single integer rather than a collection.
        /// </summary>
        [UsedImplicitly]
        public int CircuitConfigurationPermanentId { get; set; }
        [UsedImplicitly]
        public int CircuitConfigurationPhysicalVolumeControlId { get; set; }
        [UsedImplicitly]
        public int CircuitConfigurationSwitchId { get; set; }
        [UsedImplicitly]
        public bool CircuitConfigurationIsDirectional { get; set; }
        [UsedImplicitly]
        public bool CircuitConfigurationHasTelecoil { get; set; }
        [UsedImplicitly]
        public bool CircuitConfigurationHasGmr { get; set; }
        [UsedImplicitly]
        public int AllowedRicReceiverTypes { get; set; }

        #endregion

        #region Program Variables

        [UsedImplicitly]
        public string ProgramReleased { get; set; }
        /// <summary>
        /// Starts as an empty string rather than null, so Tier is non-null unless a caller assigns
        /// null.
        /// </summary>
        [UsedImplicitly]
        public string Tier { get; set; } = String.Empty;
        [UsedImplicitly]
        public int TierSortOrder { get; set; }

        #endregion

        #region Product Variables

        [UsedImplicitly]
        public bool IsHearingProtection { get; set; }
        [UsedImplicitly]
        public int CircuitConfigurationExtendedProperties { get; set; }

        #endregion

        #region MasterMarketingLine

        /// <summary>
        /// Together with CatalogName and Brand, this mirrors the Id, Name and Brand values that
        /// CatalogDataResult holds for a catalog.
        /// </summary>
        [UsedImplicitly]
        public int CatalogId { get; set; }

        [UsedImplicitly]
        public string CatalogName { get; set; }
        [UsedImplicitly]
        public string Brand { get; set; }

        [UsedImplicitly]
        public int MasterMarketingLineId { get; set; }

        #endregion

        #region MarketedProductName

        [UsedImplicitly]
        public string MarketedProductNameStringKey { get; set; }

        #endregion

        #region MarketedProductSeries

        [UsedImplicitly]
        public string MarketedProductSeriesStringKey { get; set; }

        #endregion

        #region MarketedStyle

        [UsedImplicitly]
        public string MarketedStyleStringKey { get; set; }

        #endregion

        #region ZenrovioMarketingLine Variables

        [UsedImplicitly]
        public string UntranslatedZenrovioMarketingLine { get; set; }
        [UsedImplicitly]
        public string UntranslatedZenrovioMarketingSeries { get; set; }

        /// <summary>
        /// These four availability flags are independent booleans, and nothing here ties one to
        /// another.
        /// </summary>
        [UsedImplicitly]
        public bool AvailableForFittingProductSelection { get; set; }
        [UsedImplicitly]
        public bool AvailableForManufacturingNewOrders { get; set; }
        [UsedImplicitly]
        public bool AvailableForManufacturingRemakeOrRepair { get; set; }
        [UsedImplicitly]
        public bool IncludeInAutoMatrixSelection { get; set; }
        /// <summary>
        /// The only nullable integer in the type, so an absent value is null rather than 0.
        /// </summary>
        [UsedImplicitly]
        public int? FirstReadGroupId { get; set; }

        #endregion

        #region Legacy Table Variables

        /// <summary>
        /// Sort orders are plain integers, and the type itself applies no ordering.
        /// </summary>
        [UsedImplicitly]
        public int MarketedProductSeriesSortOrder { get; set; }

        [UsedImplicitly]
        public int MarketedProductLineSortOrder { get; set; }
        [UsedImplicitly]
        public int LegacyProductLineIncludeId { get; set; }

        #endregion
    }
}
