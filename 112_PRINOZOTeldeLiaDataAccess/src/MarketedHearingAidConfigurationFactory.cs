/*
 * Builds IMarketedHearingAidConfiguration objects from rows returned by an
 * IInstrumentConfigurationProvider. Single lookups go through a key. The RepositoryContainer
 * overloads fetch the provider and delegate to the provider overloads. The keyed overload keeps
 * one result per key in a named application cache and builds it from the provider's row when
 * needed. The wireless-discovery overload first turns a parameter dictionary into such a key,
 * decoding it according to its serialization version. The catalog and hearing-aid-configuration
 * queries map every row with the same private mapper and pass default runtime-context values; of
 * these two, only the catalog list is sorted.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using PRINOZO.Common.ComponentFramework.Data;
using PRINOZO.Common.ComponentFramework.Utils;
using PRINOZO.Common.DataAccess;
using PRINOZO.Common.Extensions.System;
using PRINOZO.Common.Serialization.Parameters.Compiled;
using PRINOZO.TeldeLia.Definition.ProductStructures;
using PRINOZO.TeldeLia.Parameters.ManufacturerDataArea;

namespace PRINOZO.TeldeLia.DataAccess
{
    public class MarketedHearingAidConfigurationFactory : IMarketedHearingAidConfigurationFactory
    {
        /// <summary>
        /// Backing field for Common; stays null until Common is first read.
        /// </summary>
        private static MarketedHearingAidConfigurationFactory _common;
        public static IMarketedHearingAidConfigurationFactory Common
        {
            get
            {
                // Passing the field by reference lets LazyInit store the instance it creates, so
                // later reads of Common reuse that object.
                return ThreadSafe.LazyInit(ref _common);
            }
        }

        /// <summary>
        /// Throws if the container is null or holds no IInstrumentConfigurationProvider, then
        /// defers to the provider overload so both entry points share one cache and one lookup
        /// path.
        /// </summary>
        public IMarketedHearingAidConfiguration CreateMarketedHearingAidConfiguration(IMarketedHearingAidConfigurationKey marketedHearingAidConfigurationKey, RepositoryContainer repositoryContainer, IApplicationCache applicationCacheOverride = null)
        {
            repositoryContainer.ThrowIfNull("repositoryContainer");

            var dataProvider = repositoryContainer.GetRepositoryOrThrowIfMissing<IInstrumentConfigurationProvider>();

            return CreateMarketedHearingAidConfiguration(marketedHearingAidConfigurationKey, dataProvider, applicationCacheOverride);
        }
        public IMarketedHearingAidConfiguration CreateMarketedHearingAidConfiguration(IMarketedHearingAidConfigurationKey marketedHearingAidConfigurationKey, IInstrumentConfigurationProvider dataProvider, IApplicationCache applicationCacheOverride = null)
        {
            // Uses the override cache when one is passed, otherwise the shared
            // ApplicationCache.Common; every call that uses the same cache reads the same named
            // sub-cache, so a result built once is reused for a matching key.
            var marketedHearingAidConfigurationCache =
                (applicationCacheOverride ?? ApplicationCache.Common)
                .GetCache<IMarketedHearingAidConfigurationKey, IMarketedHearingAidConfiguration>("MarketedHearingAidConfigurationFromKey", 8);

            // The lambda supplies the value stored under this key; a provider exception or the
            // not-found exception below propagates to the caller, so no null is ever returned for
            // a key.
            IMarketedHearingAidConfiguration marketedHearingAidConfiguration = marketedHearingAidConfigurationCache.AddOrGetExisting(
                marketedHearingAidConfigurationKey,
                () =>
                {

                    var data = dataProvider.PopulateMarketedHearingAidConfiguration(marketedHearingAidConfigurationKey);

                    // A null row means no configuration matches the key's catalog, marketing line
                    // and configuration ids; the message lists all three to identify the missing
                    // record.
                    if (data == null)
                    {
                            throw new InvalidDataException(
                                "Cannot find MarketedHearingAidConfiguration with IDs of: (CatalogAidId): " +
                                marketedHearingAidConfigurationKey.CatalogId +
                                ", (MasterMarketingLineAidId): " + marketedHearingAidConfigurationKey.MasterMarketingLineId +
                                ", (HearingAidConfigurationAidId): " + marketedHearingAidConfigurationKey.HearingAidConfigurationId);
                        }

                    // CROS type, side and hardware parameter-set style are taken from the key
                    // rather than the row, because the row does not carry this runtime context.
                    return PopulateOneConfigurationFromData(data, marketedHearingAidConfigurationKey.CrosDeviceType, marketedHearingAidConfigurationKey.Side, marketedHearingAidConfigurationKey.HardwareParameterSetStyle);
                });

            return marketedHearingAidConfiguration;
        }
        /// <summary>
        /// Maps one provider row to a MarketedHearingAidConfiguration: it casts stored integer ids
        /// to their enums and wraps tier, matrix and brand values in their own types; the three
        /// runtime-context values come from the caller.
        /// </summary>
        private static IMarketedHearingAidConfiguration PopulateOneConfigurationFromData(MarketedHearingAidConfigurationDataResult data, CrosDeviceType crosDeviceType, Side side, string hardwareParameterSetStyle)
        {
            // Casting an int to an enum never fails in C#, so this check is what rejects a circuit
            // configuration id with no CircuitConfigurationName member; such an id throws
            // NotImplementedException instead of producing an unnamed enum value.
            if (!Enum.IsDefined(typeof(CircuitConfigurationName), data.CircuitConfigurationPermanentId))
            {
                throw new NotImplementedException("CircuitConfiguration.PermanentId value of " + data.CircuitConfigurationPermanentId + " is not found in the CircuitConfigurationName enum.");
            }

            // The extended-properties integer is read as a flag set, and only the InwardFacingMic
            // bit is used.
            var circuitConfigurationHasInwardFacingMic = ((CircuitConfigurationExtendedPropertiesFlags)data.CircuitConfigurationExtendedProperties).HasExtendedProperty(CircuitConfigurationExtendedPropertiesFlags.InwardFacingMic);

            var circuitConfiguration = new CircuitConfiguration(
                (CircuitConfigurationName)(data.CircuitConfigurationPermanentId),
                (SwitchType)(data.CircuitConfigurationSwitchId),
                (PhysicalVolumeControlType)(data.CircuitConfigurationPhysicalVolumeControlId),
                data.CircuitConfigurationIsDirectional,
                data.CircuitConfigurationHasTelecoil,
                data.CircuitConfigurationHasGmr,
                circuitConfigurationHasInwardFacingMic);

            return new MarketedHearingAidConfiguration(
                hearingAidConfigurationId: data.HearingAidConfigurationId, // PrimaryKey
                crosDeviceType: crosDeviceType, // Runtime context
                side: side, // Runtime context
                hardwareParameterSetStyle: hardwareParameterSetStyle, // Runtime context
                productProfile: data.ProductProfile,
                tier: new Tier(data.Tier),
                style: (Style)(data.StyleId),
                matrix: new Matrix(data.MatrixOutput, data.MatrixGain),
                matrixPowerLevel: data.MatrixPowerLevel,
                legacyCircuitFeaturePackageId: data.LegacyCircuitFeaturePackageId,
                connectivityCapabilities: (ConnectivityCapabilities) data.ConnectivityCapabilitiesId,
                isRechargeable: data.IsRechargeable,
                legacyProductFamilyId: data.LegacyProductFamilyId,
                legacyDesignGroupId: data.LegacyDesignGroupId,
                circuitConfiguration: circuitConfiguration,
                allowedRicReceiverTypes: (AllowedRicReceiverTypes) data.AllowedRicReceiverTypes,
                programReleased: data.ProgramReleased,
                tierSortOrder: data.TierSortOrder,
                isHearingProtection: data.IsHearingProtection,
                catalogId: data.CatalogId,
                catalogName: data.CatalogName,
                brand: new Brand(data.Brand),
                masterMarketingLineId: data.MasterMarketingLineId,
                marketedProductNameStringKey: data.MarketedProductNameStringKey,
                marketedProductSeriesStringKey: data.MarketedProductSeriesStringKey,
                marketedStyleStringKey: data.MarketedStyleStringKey,
                untranslatedZenrovioMarketingLine: data.UntranslatedZenrovioMarketingLine,
                untranslatedZenrovioMarketingSeries: data.UntranslatedZenrovioMarketingSeries,
                availableForFittingProductSelection: data.AvailableForFittingProductSelection,
                availableForManufacturingNewOrders: data.AvailableForManufacturingNewOrders,
                availableForManufacturingRemakeOrRepair: data.AvailableForManufacturingRemakeOrRepair,
                includeInAutoMatrixSelection: data.IncludeInAutoMatrixSelection,
                firstReadGroupId: data.FirstReadGroupId,
                marketedProductSeriesSortOrder: data.MarketedProductSeriesSortOrder,
                marketedProductLineSortOrder: data.MarketedProductLineSortOrder,
                legacyProductLineIncludeId: data.LegacyProductLineIncludeId
            );
        }

        /// <summary>
        /// Resolves IInstrumentConfigurationProvider from the container, which must be non-null and
        /// contain one, then runs the provider overload below with the same arguments.
        /// </summary>
        public IReadOnlyList<IMarketedHearingAidConfiguration> GetAllMarketingConfigurationsForCatalog(int catalogId, RepositoryContainer repositoryContainer, IApplicationCache applicationCacheOverride = null, bool onlyPiccoloAndForward = false, bool excludeFittingSoftwareReadOnlyRecords = false)
        {
            repositoryContainer.ThrowIfNull("repositoryContainer");

            var dataProvider = repositoryContainer.GetRepositoryOrThrowIfMissing<IInstrumentConfigurationProvider>();

            return GetAllMarketingConfigurationsForCatalog(
                catalogId,
                dataProvider,
                applicationCacheOverride,
                onlyPiccoloAndForward,
                excludeFittingSoftwareReadOnlyRecords
            );
        }
        public IReadOnlyList<IMarketedHearingAidConfiguration> GetAllMarketingConfigurationsForCatalog(int catalogId, IInstrumentConfigurationProvider dataProvider, IApplicationCache applicationCacheOverride = null, bool onlyPiccoloAndForward = false, bool excludeFittingSoftwareReadOnlyRecords = false)
        {
            // Filtering by catalog and by the two flags happens inside the provider query, not in
            // this method.
            var rawData = dataProvider.GetAllMarketingConfigurationsForCatalog(catalogId, onlyPiccoloAndForward, excludeFittingSoftwareReadOnlyRecords);
                // A null result from the provider becomes an empty list, so callers can enumerate
                // the result without a null check.
                if (rawData == null)
                {
                return new List<IMarketedHearingAidConfiguration>();
                }
                var returnVal = new List<IMarketedHearingAidConfiguration>(rawData.Count);
            foreach (var data in rawData)
                {
                // Catalog rows carry no runtime context, so each entry is built with the enum
                // defaults and a null hardware parameter-set style.
                var crosDeviceType = default(CrosDeviceType);
                var side = default(Side);
                string hardwareParameterSetStyle = null;

                var oneConfig = PopulateOneConfigurationFromData(data, crosDeviceType, side, hardwareParameterSetStyle);

                returnVal.Add(oneConfig);
                }
                // Orders the list with MarketedHearingAidConfigurationSorter: series, line and
                // tier sort orders first, then style, matrix and circuit details.
                returnVal.Sort(new MarketedHearingAidConfigurationSorter());
            return returnVal;
            }
        public IReadOnlyList<IMarketedHearingAidConfiguration> GetAllMarketingConfigurationsForHearingAidConfiguration(int hearingAidConfigurationId, IInstrumentConfigurationProvider dataProvider, IApplicationCache applicationCacheOverride = null)
        {
            // Rows are mapped in the order the provider returns them; a null result gives an empty
            // list, and runtime context is defaulted as in the catalog query.
            var rawData = dataProvider.GetAllMarketingConfigurationsForHearingAidConfiguration(hearingAidConfigurationId);
            if (rawData == null)
            {
                return new List<IMarketedHearingAidConfiguration>();
            }
            var returnVal = new List<IMarketedHearingAidConfiguration>(rawData.Count);
            foreach (var data in rawData)
            {
                var crosDeviceType = default(CrosDeviceType);
                var side = default(Side);
                string hardwareParameterSetStyle = null;

                var oneConfig = PopulateOneConfigurationFromData(data, crosDeviceType, side, hardwareParameterSetStyle);

                returnVal.Add(oneConfig);
            }
            return returnVal;
        }

        /// <summary>
        /// Resolves a configuration from fields read during wireless discovery: the fields are
        /// turned into a key, and the key overload does the cached lookup.
        /// </summary>
        public IMarketedHearingAidConfiguration CreateMarketedHearingAidConfiguration(IDictionary<string, object> wirelessDiscoveryFields, IInstrumentConfigurationProvider aidConfigurationProvider, IApplicationCache applicationCacheOverride = null)
        {
            // Each string key is converted to a ParameterIdentifier with that type's explicit
            // conversion, so the compiled parameter serializer can read the values.
            var wirelessDiscoveryParameters = new DigitalInstrumentValues(wirelessDiscoveryFields.Select(x => new KeyValuePair<ParameterIdentifier, object>((ParameterIdentifier)x.Key, x.Value)));

            IMarketedHearingAidConfigurationKey key = null;

            // The serialization version is chosen from which parameter identifiers are present;
            // this switch handles versions 1 and 3.
            switch (MarketedHearingAidConfigurationSerializer.Common.GetHearingAidConfigurationSerializationVersion(wirelessDiscoveryParameters.Keys))
            {
                case 1:
                {
#pragma warning disable 612
                    // Warning 612 is suppressed for this use of the V1 serialization type, which
                    // is marked obsolete.
                    var hearingAidConfigurationV1 = CompiledParameterSerializerFactory.Common.DeserializeFromParameters<HearingAidConfigurationV1Serialization>(wirelessDiscoveryParameters);
#pragma warning restore 612

                    // V1 data holds product family, style, matrix, feature package and
                    // line-include ids; the provider maps that combination to the catalog,
                    // marketing line and configuration ids that a V2 key needs.
                    var v2Data = aidConfigurationProvider.ConvertV1ConfigurationValuesIntoV2Values(
                        (int)hearingAidConfigurationV1.ProductFamilyID, (int)hearingAidConfigurationV1.StyleID,
                        (int)hearingAidConfigurationV1.MatrixOutput, (int)hearingAidConfigurationV1.MatrixGain,
                        (int)hearingAidConfigurationV1.CircuitFeaturePackageID, (int)hearingAidConfigurationV1.ProductLineIncludeID);

                    // If no row matches, an exception is thrown rather than a key built from
                    // partial data; the message repeats the V1 ids used in the lookup.
                    if (v2Data == null)
                    {
                            throw new InvalidDataException(
                                "Cannot find HearingAidConfiguration with IDs of: (ProductFamilyID): " +
                                hearingAidConfigurationV1.ProductFamilyID + ", (StyleID): " + hearingAidConfigurationV1.StyleID +
                                ", (MatrixOutput/Gain): " + hearingAidConfigurationV1.MatrixOutput + "/" +
                                hearingAidConfigurationV1.MatrixGain +
                                ", (CircuitFeaturePackageID): " + hearingAidConfigurationV1.CircuitFeaturePackageID
                                );
                    }

                    // V1 carries no side or hardware parameter-set style, so both take default
                    // values; a missing CROS type becomes the enum default through
                    // GetValueOrDefault.
                    key = new MarketedHearingAidConfigurationKey(v2Data.CatalogId, v2Data.MasterMarketingLineId, v2Data.HearingAidConfigurationId, wirelessDiscoveryParameters.GetCrosDeviceType().GetValueOrDefault(), default(Side), default(string));
                    break;
                }
                case 3:
                    {
                        var hearingAidConfigurationV3 = CompiledParameterSerializerFactory.Common.DeserializeFromParameters<HearingAidConfigurationV3Serialization>(wirelessDiscoveryParameters);

                        // V3 holds the key ids directly; the side string is parsed with
                        // StringToSide, and the hardware parameter-set style is copied as is.
                        key = new MarketedHearingAidConfigurationKey(hearingAidConfigurationV3.CatalogId, hearingAidConfigurationV3.MasterMarketingLineId, hearingAidConfigurationV3.HearingAidConfigurationId, wirelessDiscoveryParameters.GetCrosDeviceType().GetValueOrDefault(), hearingAidConfigurationV3.Side.StringToSide(), hearingAidConfigurationV3.HardwareParameterSetStyle);
                        break;
                    }
            }

            // Both versions go through the keyed overload, so discovery results use the same cache
            // as direct lookups.
            return CreateMarketedHearingAidConfiguration(key, aidConfigurationProvider, applicationCacheOverride);
        }
    }
}
