/*
 * Maps a marketed hearing aid configuration onto one that a destination firmware can run. The
 * public method first asks the private helper for an equivalent configuration in the source
 * catalog. Only when that yields 0 does it call TryGetIsCatalogRetired on the source catalog, and
 * on success it repeats the helper against the catalog ID that call returns. A match becomes a new
 * key, which the common factory turns into the returned configuration. If both attempts fail, the
 * method logs and returns null. The helper returns 0 as its "nothing found" value, and the caller
 * tests for exactly that.
 */
using System;
using System.Linq;
using PRINOZO.Common.Definition.FirmwareStructures;
using PRINOZO.Common.Logging;
using PRINOZO.TeldeLia.Definition.ProductStructures;
using JetBrains.Annotations;

#nullable enable

namespace PRINOZO.TeldeLia.DataAccess
{
    public static class IInstrumentConfigurationProviderExtensions
    {
        /// <summary>
        /// Given a wanted configuration (which might be on a new catalog which does not support the existing firmware), come up with a new configuration which supports the firmware.
        /// </summary>
        /// <returns>A new marketed configuration object, or null if the destination firmware does not support it</returns>
        [CanBeNull]
        public static IMarketedHearingAidConfiguration GetTargetFirmwareMarketedHearingAidConfiguration(
            this IInstrumentConfigurationProvider configProvider,
            IMarketedHearingAidConfiguration sourceConfiguration,
            FirmwareVersion destinationFirmware,
            FirmwareConfigurationVersion destinationFirmwareConfigurationVersion, // for logging only
            ICategorizedLogger logger,
            ILogicalParameterInterfaceVersion destinationLpiVersionIfKnown = null // primarily for unit tests, not production code
            )
        {
            // A nonzero result is an equivalent configuration within the source's own catalog
            // whose firmware list contains the destination firmware.
            var destinationHearingAidConfigurationId = GetHAConfigForDestFirmware(configProvider, sourceConfiguration, sourceConfiguration.CatalogId, destinationFirmware, logger);
            if (destinationHearingAidConfigurationId != 0) // don't change catalog if there is a possible HAConfig
            {
                // Only the configuration ID differs from the source; catalog, marketing line, CROS
                // device type, side and parameter set style are copied unchanged.
                var destinationKey = new MarketedHearingAidConfigurationKey(
                    sourceConfiguration.CatalogId,
                    sourceConfiguration.MasterMarketingLineId,
                    destinationHearingAidConfigurationId,
                    sourceConfiguration.CrosDeviceType,
                    sourceConfiguration.Side,
                    sourceConfiguration.HardwareParameterSetStyle);

                // The factory gets the new key and the provider with null as its third argument,
                // and its ProductProfile is read back for the log line below.
                var destinationMarketedConfig = MarketedHearingAidConfigurationFactory.Common.
                    CreateMarketedHearingAidConfiguration(destinationKey, configProvider, null);

                // Both the source and the destination product profiles are logged, so a profile
                // change caused by the new configuration ID is visible.
                logger.Info($"Device with product profile {sourceConfiguration.ProductProfile} ID={sourceConfiguration.HearingAidConfigurationId} Catalog={sourceConfiguration.CatalogId} and PSS={sourceConfiguration.HardwareParameterSetStyle} is supported on firmware configuration {destinationFirmwareConfigurationVersion}.  Using HAConfig {destinationHearingAidConfigurationId} and ProductProfile {destinationMarketedConfig.ProductProfile}.");
                return destinationMarketedConfig;
            }
            else if (configProvider.TryGetIsCatalogRetired(sourceConfiguration.CatalogId, out var retiredCatalogId)) // catalog change needed - do this if no equivalent HAConfig is possible
            {
                // Same lookup as before, with the same source configuration ID and parameter set
                // style, but against the catalog ID that TryGetIsCatalogRetired reported.
                destinationHearingAidConfigurationId = GetHAConfigForDestFirmware(configProvider, sourceConfiguration, retiredCatalogId, destinationFirmware, logger);

                // If this second lookup also returns 0, control falls through to the "not
                // supported" log and the null return.
                if (destinationHearingAidConfigurationId != 0)
                {
                    // Same key as the first branch except that the catalog becomes the ID from
                    // TryGetIsCatalogRetired.
                    var destinationKey = new MarketedHearingAidConfigurationKey(
                        retiredCatalogId,
                        sourceConfiguration.MasterMarketingLineId,
                        destinationHearingAidConfigurationId,
                        sourceConfiguration.CrosDeviceType,
                        sourceConfiguration.Side,
                        sourceConfiguration.HardwareParameterSetStyle);

                    var destinationMarketedConfig = MarketedHearingAidConfigurationFactory.Common.
                        CreateMarketedHearingAidConfiguration(destinationKey, configProvider, null);

                    logger.Info($"Device with product profile {sourceConfiguration.ProductProfile} ID={sourceConfiguration.HearingAidConfigurationId} Catalog={sourceConfiguration.CatalogId} and PSS={sourceConfiguration.HardwareParameterSetStyle} is supported on firmware configuration {destinationFirmwareConfigurationVersion} after changing to HAConfig {destinationHearingAidConfigurationId} and ProductProfile {destinationMarketedConfig.ProductProfile}, but we had to change to catalog {retiredCatalogId}.");
                    return destinationMarketedConfig;
                }
            }

            // Reached when the first lookup found nothing and either TryGetIsCatalogRetired
            // returned false or the lookup in that catalog also found nothing.
            logger.Info($"Device with product profile {sourceConfiguration.ProductProfile} ID={sourceConfiguration.HearingAidConfigurationId} Catalog={sourceConfiguration.CatalogId} and PSS={sourceConfiguration.HardwareParameterSetStyle} is not supported at all on firmware configuration {destinationFirmwareConfigurationVersion}");
            return null;
        }

        /// <summary>
        /// Returns the ID of an equivalent configuration in catalog useThisCatalogId whose firmware
        /// list contains destinationFirmware, or 0 when there is none. It walks the provider's list
        /// from the end, so the last qualifying entry wins: with candidates 10, 20, 30 where 20 and
        /// 30 support the firmware, the result is 30.
        /// </summary>
        private static int GetHAConfigForDestFirmware(
            IInstrumentConfigurationProvider configProvider,
            IMarketedHearingAidConfiguration sourceConfiguration,
            int useThisCatalogId,
            FirmwareVersion destinationFirmware,
            ICategorizedLogger logger)
        {
            // Equivalents are looked up across all programs by the source configuration ID, the
            // given catalog and the source's parameter set style. A null list is treated below as
            // zero candidates.
            var destinationConfigurations = configProvider.GetEquivalentConfigurationsInAllPrograms(
                sourceConfiguration.HearingAidConfigurationId,
                useThisCatalogId,
                sourceConfiguration.HardwareParameterSetStyle);

            // Starts at 0, which the caller reads as no match.
            var destinationHearingAidConfigurationId = 0;
            if (destinationConfigurations == null)
            {
                logger.Info($"Device with product profile {sourceConfiguration.ProductProfile} ID={sourceConfiguration.HearingAidConfigurationId} found 0 configurations which are equivalent for Catalog {useThisCatalogId} and PSS {sourceConfiguration.HardwareParameterSetStyle} which are eligible for Firmware {destinationFirmware}.");
            }
            else
            {
                // go in reverse order supporting the possibility that we might re-select something from before the firmware change was performed
                foreach (var destination in destinationConfigurations.Reverse())
                {
                    // One provider call per candidate until the first match, because the loop
                    // breaks as soon as one qualifies.
                    var firmwareVersionCapabilities = configProvider.GetAllFirmwareVersionsForHearingAidConfiguration(destination.HearingAidConfigurationId);
                    if (firmwareVersionCapabilities.Contains(destinationFirmware))
                    {
                        logger.Info($"Device with product profile {sourceConfiguration.ProductProfile} ID={sourceConfiguration.HearingAidConfigurationId} has an eligible configuration ID={destination.HearingAidConfigurationId} for Firmware {destinationFirmware}.");
                        // Storing the ID and breaking stops the reverse walk at the last-listed
                        // qualifying candidate.
                        destinationHearingAidConfigurationId = destination.HearingAidConfigurationId;
                        break;
                    }
                }

                // Still 0 means no candidate supports the firmware. An empty but non-null list
                // also lands here and logs a count of 0.
                if (destinationHearingAidConfigurationId == 0)
                {
                    logger.Info($"Device with product profile {sourceConfiguration.ProductProfile} ID={sourceConfiguration.HearingAidConfigurationId} found {destinationConfigurations.Count} configurations which are equivalent for Catalog {useThisCatalogId} and PSS {sourceConfiguration.HardwareParameterSetStyle}, but none of them can work with Firmware {destinationFirmware}.");
                }
            }

            return destinationHearingAidConfigurationId;
        }
    }
}
#nullable disable
