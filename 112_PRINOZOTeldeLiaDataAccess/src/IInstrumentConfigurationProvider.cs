/*
 * Declares the queries over product data for hearing aid configurations. These cover configuration
 * rows by key, id or catalog, marketed variants, catalog brand and retirement, supported firmware,
 * V1-to-V2 value conversion, design details, equivalent configurations and battery
 * characteristics. Most lookups take a numeric configuration id, which the
 * GetHearingAidConfigurationId overloads resolve from descriptive fields.
 */
using System.Collections.Generic;
using PRINOZO.Common.Definition.FirmwareStructures;
using PRINOZO.TeldeLia.Definition.ProductStructures;

namespace PRINOZO.TeldeLia.DataAccess
{
    /// <summary>
    /// The hearing aid configurations of the product data: their rows, catalogs, supported
    /// firmware and hardware parameter set styles.
    /// </summary>
    public interface IInstrumentConfigurationProvider
    {
        HearingAidConfigurationDataResult PopulateHearingAidConfiguration(IHearingAidConfigurationKey hearingAidConfigurationKey);

        MarketedHearingAidConfigurationDataResult PopulateMarketedHearingAidConfiguration(IMarketedHearingAidConfigurationKey marketedHearingAidConfigurationKey);

        /// <summary>
        /// Both filter flags default to false, so a plain call applies neither filter.
        /// </summary>
        ICollection<MarketedHearingAidConfigurationDataResult> GetAllMarketingConfigurationsForCatalog(int catalogId, bool onlyPiccoloAndForward = false, bool excludeFittingSoftwareReadOnlyRecords = false);

        ICollection<MarketedHearingAidConfigurationDataResult> GetAllMarketingConfigurationsForHearingAidConfiguration(int hearingAidConfigurationId);

        string GetBrandOfCatalog(int catalogId);

        /// <summary>
        /// The Try pattern: the bool tells whether the catalog is retired, and the out parameter
        /// carries the replacement catalog id.
        /// </summary>
        bool TryGetIsCatalogRetired(int catalogId, out int replacementCatalogId);

        ICollection<HearingAidConfigurationDataResult> GetAllHearingAidConfigurations();

        ICollection<HearingAidConfigurationDataResult> GetAllHearingAidConfigurationsForLpiVersion(LogicalParameterInterfaceVersion lpiVersion, bool includeAllHardwareParameterSetStyles);

        ICollection<FirmwareVersion> GetAllFirmwareVersionsForHearingAidConfiguration(int hearingAidConfigurationId);

        /// <summary>
        /// Maps the six V1 identifying values onto V2 configuration data.
        /// </summary>
        HearingAidConfigurationV2Data ConvertV1ConfigurationValuesIntoV2Values(int productFamilyId, int styleId, int matrixOutput, int matrixGain, int circuitFeaturePackageId, int productLineIncludeId);

        /// <summary>
        /// The nullable result lets the lookup return no id at all.
        /// </summary>
        int? GetHearingAidConfigurationId(int productFamilyId, int styleId, int matrixOutput, int matrixGain, int circuitFeaturePackageId);

        /// <summary>
        /// Identifies the configuration by product profile, tier and circuit configuration instead
        /// of numeric family and package ids.
        /// </summary>
        int? GetHearingAidConfigurationId(string productProfile, string tier, int styleId, int matrixOutput, int matrixGain, CircuitConfigurationName circuitConfiguration);

        int? GetEngineeringInstrumentId(int hearingAidConfigurationId);

        bool IsPiccoloConfigurationSupportedUsingAllKeys(IHearingAidConfigurationKey hearingAidConfigurationKey);

        /// <summary>
        /// Three-valued: true, false, or null.
        /// </summary>
        bool? IsPiccolo(int hearingAidConfigurationId);

        /// <summary>
        /// The LPI version is optional and defaults to null.
        /// </summary>
        ConfigurationSupportResult IsConfigurationSupported(int? hearingAidConfigurationId, FirmwareConfigurationVersion firmwareConfigurationVersion, ILogicalParameterInterfaceVersion logicalParameterInterfaceVersion = null);

        string LookupDefaultHardwareParameterSetStyle(int hearingAidConfigurationId);

        HearingAidDesignDetailsDataResult LookupHearingAidDesignDetails(int hearingAidConfigurationId);

        /// <summary>
        /// The hardware parameter set style is optional and defaults to null.
        /// </summary>
        ICollection<EquivalentConfigurationDataResult> GetEquivalentConfigurationsInAllPrograms(int hearingAidConfigurationId, int catalogId, string hardwareParameterSetStyle = null);

        /// <summary>
        /// Battery characteristics depend on both the configuration key and a manufacturing
        /// variation package.
        /// </summary>
        BatteryCharacteristics GetBatteryCharacteristics(IHearingAidConfigurationKey hearingAidConfigurationKey, int manufacturingVariationPackageId);
    }
}
