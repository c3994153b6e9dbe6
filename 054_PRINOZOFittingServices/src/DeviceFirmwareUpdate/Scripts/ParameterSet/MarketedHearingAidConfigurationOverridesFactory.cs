using PRINOZO.Common.Definition.FirmwareStructures;
using PRINOZO.Common.Extensions.System;
using PRINOZO.Common.Logging;
using PRINOZO.Common.Parameters;
using PRINOZO.Common.Parameters.LogicalDefinitions;
using PRINOZO.FCP.FirmwareServices.DeviceFirmwareUpdate.Scripts;
using PRINOZO.TeldeLia.DataAccess;
using PRINOZO.TeldeLia.Definition.ProductStructures;
using PRINOZO.VirtualFitting.DataAccess;
using PRINOZO.VirtualFitting.Features.Framework.Data;
using PRINOZO.VirtualFitting.Features.FittingConfiguration;
using PRINOZO.VirtualFitting.Services.CustomPresetUpgrading.Implementation;
using PRINOZO.VirtualFitting.Services.Framework;
using System;
using System.Collections.Generic;
using System.Linq;

namespace PRINOZO.Fitting.Services.DeviceFirmwareUpdate.Scripts.ParameterSet
{
    /// <summary>
    /// Overrides factory for the marketed hearing aid configuration (MHAC) path fixups. 
    /// </summary>
    public class MarketedHearingAidConfigurationOverridesFactory : IUpgradePathSpecificOverridesFactory
    {
        /// <summary>
        /// The minimum platform version on older firmware where the device supports fixups due to presets applying differently.
        /// </summary>
        private const int G23ThroughMozartPlatformVersionNumber = 8;

        /// <summary>
        /// The firmware source product program version which is applicable for G23 product upgrade.
        /// </summary>
        private const int G23ProductProgramVersionNumber = 2;

        /// <summary>
        /// The firmware product program version which is minimally applicable for Yellowstone product upgrade.
        /// </summary>
        private const int YellowstoneProductProgramVersionNumber = 3;

        /// <summary>
        /// The logical parameter context id of the Google Fast Pair context.
        /// </summary>
        private const int GoogleFastPairContextId = 1079;
        
        /// <summary>
        /// The log.
        /// </summary>
        private readonly ICategorizedLogger _logger;

        /// <summary>
        /// Provider to access instrument configurations.
        /// </summary>
        private readonly IInstrumentConfigurationProvider _instrumentConfigurationProvider;

        /// <summary>
        /// Provider to access feature data for hearing aid configuration.
        /// </summary>
        private readonly IHearingAidFeatureDataProvider _featureDataProvider;

        /// <summary>
        /// The target firmware configuration version.
        /// </summary>
        private readonly FirmwareConfigurationVersion _targetFirmwareConfigurationVersion;

        /// <summary>
        /// The fitting configuration feature from the source device.
        /// </summary>
        private readonly IFittingConfigurationFeature _sourceDeviceFittingConfigurationFeature;

        /// <summary>
        /// The default constructor for MHACOverridesFactory.
        /// </summary>
        /// <param name="instrumentConfigurationProvider">Provider to access instrument configurations.</param>
        /// <param name="featureDataProvider">Provider to access feature data for hearing aid configuration.</param>
        /// <param name="targetFirmwareConfigurationVersion">The target firmware configuration version.</param>
        /// <param name="logger">The log.</param>
        /// <param name="sourceDeviceFittingConfigurationFeature">The fitting configuration feature from the source device.</param>
        public MarketedHearingAidConfigurationOverridesFactory(
            IInstrumentConfigurationProvider instrumentConfigurationProvider,
            IHearingAidFeatureDataProvider featureDataProvider,
            IFittingConfigurationFeature sourceDeviceFittingConfigurationFeature,
            FirmwareConfigurationVersion targetFirmwareConfigurationVersion,
            ICategorizedLogger logger)
        {
            _instrumentConfigurationProvider = instrumentConfigurationProvider.ThrowIfNull(nameof(instrumentConfigurationProvider));
            _featureDataProvider = featureDataProvider.ThrowIfNull(nameof(featureDataProvider));
            _sourceDeviceFittingConfigurationFeature = sourceDeviceFittingConfigurationFeature.ThrowIfNull(nameof(sourceDeviceFittingConfigurationFeature));
            _targetFirmwareConfigurationVersion = targetFirmwareConfigurationVersion.ThrowIfNull(nameof(targetFirmwareConfigurationVersion));
            _logger = logger.ThrowIfNull(nameof(logger));
        }


        /// <summary>
        /// True when the pairing key parameters sit under different identifiers on source and
        /// target, so the stored keys must be copied across to the new identifiers.
        /// </summary>
        private bool GetDoesUpdatePathRequireOppositeSideKeysMigration(IParameterAvailabilityProvider targetProvider, IParameterAvailabilityProvider sourceProvider)
        {
            var oppositeSideSourceProvider = new OppositeSidePairingParameterProvider(sourceProvider);
            var oppositeSideTargetProvider = new OppositeSidePairingParameterProvider(targetProvider);

            // The resolving-key rule applies only if both devices have that parameter and its
            // identifier differs; a different long-term key identifier forces migration by itself.
            return
                (sourceProvider.Contains(oppositeSideSourceProvider.OppositeSideBinauralSetIdentityResolvingKeyParameterIdentifier) &&
                targetProvider.Contains(oppositeSideTargetProvider.OppositeSideBinauralSetIdentityResolvingKeyParameterIdentifier) &&
                    oppositeSideTargetProvider.OppositeSideBinauralSetIdentityResolvingKeyParameterIdentifier != oppositeSideSourceProvider.OppositeSideBinauralSetIdentityResolvingKeyParameterIdentifier) ||
                    oppositeSideTargetProvider.LongTermKeyParameterIdentifier != oppositeSideSourceProvider.LongTermKeyParameterIdentifier;
        }

        /// <summary>
        /// Main entry call, which returns the overrides provider for a given upgrade path, which potentially
        /// fixups any conversions, mandated by replacement MHAC and/or the source device.
        /// </summary>
        /// <param name="sourceMarketedFirmwareVersion">The source <see cref="MarketedFirmwareVersion"/></param>
        /// <param name="targetMarketedFirmwareVersion">The target <see cref="MarketedFirmwareVersion"/></param>
        /// <param name="sourceDeviceMetadata">Defines the source logical parameter interface.</param>
        /// <param name="targetDeviceMetadata">Defines the target logical parameter interface.</param>
        /// <param name="sourceFirmwareConfigurationVersion">The source firmware configuration version.</param>
        /// <param name="isPcFittingSessionType">A bool that indicates if the session is a PC Session.</param>
        public IFirmwareUpgradePathSpecificParameterOverrides GetParameterOverridesProviderForPath(
            MarketedFirmwareVersion sourceMarketedFirmwareVersion,
            MarketedFirmwareVersion targetMarketedFirmwareVersion,
            ILogicalParameterDefinitionAndInstantiation sourceDeviceMetadata,
            ILogicalParameterDefinitionAndInstantiation targetDeviceMetadata,
            FirmwareConfigurationVersion sourceFirmwareConfigurationVersion,
            bool isPcFittingSessionType
        )
        {
            // Stays null until some provider is needed; a null list makes the method return null,
            // meaning this path has no overrides.
            var overrideProviders = default(List<IFirmwareUpgradePathSpecificParameterOverrides>);

            var sourceMhac = sourceMarketedFirmwareVersion.MarketedHearingAidConfiguration;
            // The target configuration is resolved from the source configuration for the target
            // firmware and interface version, and may differ from the source one.
            var targetMhac = _instrumentConfigurationProvider.GetTargetFirmwareMarketedHearingAidConfiguration(
                            sourceMhac,
                            targetMarketedFirmwareVersion.Version,
                            _targetFirmwareConfigurationVersion,
                            _logger,
                            targetDeviceMetadata.Definition.LogicalParameterInterfaceVersion);

            // Without a target configuration the upgrade cannot go ahead, so the failure is logged
            // and then thrown.
            if (targetMhac == null)
            {
                _logger.Error($"There are no supported marketed hearing aid configurations for this device on {targetMarketedFirmwareVersion.Version}");
                throw new InvalidOperationException($"There are no supported marketed hearing aid configurations for this device on {targetMarketedFirmwareVersion.Version}");
            }

            // Configuration-based fixups apply only when the resolved target configuration has a
            // different key from the source one; matching keys skip straight to the key and Fast
            // Pair checks.
            if (!targetMhac.ToMarketedHearingAidConfigurationKey().Equals(sourceMarketedFirmwareVersion.MarketedHearingAidConfiguration
                .ToMarketedHearingAidConfigurationKey()))
            {
                _logger.Info($"Device with source MHAC {sourceMhac} had a matching target MHAC with new product profile {targetMhac.ProductProfile}; the target device will use MHAC values {targetMhac}.");

                // Pairs the target firmware version with the resolved target configuration, so
                // later steps read connectivity, tier and configuration id from the new
                // configuration.
                var targetMarketedFirmwareVersionForTargetMhac = new MarketedFirmwareVersion(targetMarketedFirmwareVersion.Version, targetMhac);

                // We need to branch the overrides because the firmware won't do the rest of the setup for the MHAC pairing.
                overrideProviders = new List<IFirmwareUpgradePathSpecificParameterOverrides>(capacity: 3)
                {
                    new ManufacturerDataAreaProductUpgradeParameterOverrides(targetMarketedFirmwareVersionForTargetMhac),
                };

                _logger.Info($"Device with source MHAC {sourceMhac} will have MDA branding information product upgrade overrides applied.");

                // Set by either the G23 check or the Yellowstone check below, so the Zurich fixups
                // are added at most once.
                var isZurichOverridesApplicable = false;
                // The firmware will change the factory settings values based off of what is compiled for its LPI version.
                // Which in the case of G23 means it is changing any preset values to match whatever is contained in G23
                // We never saw this when we shipped Hammett without these parameter overrides because the target device
                // would also end up getting to be the correct device.
                // We'll take this as an excuse to apply all of the upgrade path specific parameter replacements the marketing
                // team feels are necessary.
                if (sourceMarketedFirmwareVersion.Version.Program == G23ProductProgramVersionNumber &&
                    sourceMarketedFirmwareVersion.Version.Platform == G23ThroughMozartPlatformVersionNumber)
                {
                    // A G23 source, program 2 on platform 8, receives the Yellowstone fixups as
                    // well as the Zurich fixups enabled below.
                    _logger.Info($"Device with source MHAC {sourceMhac} will have G23 and Zurich product upgrade parameter overrides applied.");

                    isZurichOverridesApplicable = true;

                    overrideProviders.Add(new YellowstoneProductUpgradeParameterOverrides(
                        sourceDeviceMetadata.Definition,
                        targetDeviceMetadata.Definition,
                        targetMarketedFirmwareVersionForTargetMhac.MarketedHearingAidConfiguration.ConnectivityCapabilities,
                        _logger,
                        isPcFittingSessionType));
                }

                // Any source on program 3 needs the Zurich fixups, whatever its platform.
                if (sourceMarketedFirmwareVersion.Version.Program == YellowstoneProductProgramVersionNumber)
                {
                    _logger.Info($"Device with source MHAC {sourceMhac} will have Zurich product upgrade parameter overrides applied.");
                    isZurichOverridesApplicable = true;
                }

                if (isZurichOverridesApplicable)
                {
                    var upgradeTargetExternalMhacFeatureData = _featureDataProvider.GetFeatureData(
                        targetMarketedFirmwareVersionForTargetMhac.MarketedHearingAidConfiguration.HearingAidConfigurationId,
                        _targetFirmwareConfigurationVersion);

                    // The Zurich preset upgrade depends on the target's feedback cancellation
                    // data, so a missing feature data set stops the upgrade.
                    if (upgradeTargetExternalMhacFeatureData == null)
                    {
                        _logger.Error($"Could not retrieve feature data for HAC ID: {targetMarketedFirmwareVersionForTargetMhac.MarketedHearingAidConfiguration.HearingAidConfigurationId} and firmware configuration: {_targetFirmwareConfigurationVersion}.");
                        throw new InvalidOperationException($"Could not retrieve feature data for HAC ID: {targetMarketedFirmwareVersionForTargetMhac.MarketedHearingAidConfiguration.HearingAidConfigurationId} and firmware configuration: {_targetFirmwareConfigurationVersion}.");
                    }

                    // The indexers assume these feature and adjustment names exist; if either is
                    // missing the lookup throws rather than returning null.
                    var feedbackCancellationData = upgradeTargetExternalMhacFeatureData["Feedback Cancellation"];
                    var feedbackCancellationModeAdjustmentData =
                        feedbackCancellationData.AdjustmentDataDictionary["FeedbackCancellationMode"];

                    // We want to set all the zurich product upgrade fixups.
                    var productUpgradeOverridesProvider = new ZurichProductUpgradeParameterOverrides(
                        new ZurichActivityBasedAdaptationPresetUpgrade(
                            _sourceDeviceFittingConfigurationFeature,
                            feedbackCancellationModeAdjustmentData,
                            targetDeviceMetadata.Definition,
                            targetMarketedFirmwareVersionForTargetMhac.MarketedHearingAidConfiguration.Tier,
                            _logger),
                            _logger);

                    // Providers are added in order: branding, then Yellowstone, then Zurich, with
                    // key migration and Fast Pair appended after.
                    overrideProviders.Add(productUpgradeOverridesProvider);
                }
            }

            // Key migration is checked on every path, including ones whose configuration key did
            // not change, so the list may be created here.
            if (GetDoesUpdatePathRequireOppositeSideKeysMigration(targetDeviceMetadata.Instantiation, sourceDeviceMetadata.Instantiation))
            {
                (overrideProviders ?? (overrideProviders = new List<IFirmwareUpgradePathSpecificParameterOverrides>()))
                    .Add(new OppositeSideBondKeysParameterOverrides(targetDeviceMetadata.Instantiation, sourceDeviceMetadata.Instantiation, _logger));
            }

            // Fast Pair is considered only when the target interface has the Fast Pair context and
            // the target's feature data has a Fitting Configuration entry.
            if (targetDeviceMetadata.Definition.Contexts.Any(x => x.Id == GoogleFastPairContextId) && 
                _featureDataProvider.GetFeatureData(targetMarketedFirmwareVersion.MarketedHearingAidConfiguration.HearingAidConfigurationId, _targetFirmwareConfigurationVersion).TryGetValue("Fitting Configuration", out var fittingConfigurationFeatureData))
            {
                var targetHacId = targetMhac.HearingAidConfigurationId;
                // A FastPairBrand capability means the Fast Pair values are already in place, so
                // no manual override is added.
                if (fittingConfigurationFeatureData.Capabilities?.ContainsKey("FastPairBrand") == true)
                {
                    _logger.Info(
                        $"The application provided the CatalogId {targetHacId} " +
                        $"to the RepositoryBindingContext, " +
                        $"no manual Google Fast Pair fixups required.");
                }
                else if (!fittingConfigurationFeatureData.AdjustmentDataDictionary.ContainsKey("IsFastPairEnabled"))
                {
                    _logger.Info(
                        $"The target hearing aid configuration {targetHacId} is not mapped " +
                        $"to the Google Fast Pair feature, " +
                        $"no manual Google Fast Pair fixups required.");
                }
                else
                {
                    _logger.Info(
                        $"The application didn't provide the CatalogId {targetHacId} " +
                        $"to the RepositoryBindingContext, " +
                        $"the target HAC ID {targetHacId} is mapped to the Google Fast Play feature, " +
                        $"parameters will be set manually.");

                    (overrideProviders ?? (overrideProviders = new List<IFirmwareUpgradePathSpecificParameterOverrides>())).Add(new GoogleFastPairParameterOverrides(
                        targetDeviceMetadata.Instantiation,
                        targetMarketedFirmwareVersion.MarketedHearingAidConfiguration.Brand,
                        targetMarketedFirmwareVersion.MarketedHearingAidConfiguration.ConnectivityCapabilities,
                        targetMarketedFirmwareVersion.MarketedHearingAidConfiguration.CrosDeviceType,
                        targetMarketedFirmwareVersion.MarketedHearingAidConfiguration.UntranslatedZenrovioMarketingSeries,
                        _logger));
                }
            }

            // The plan keeps the providers in the order they were added.
            return overrideProviders == null ? null : new ProductUpgradePathSpecificOverridesPlan(overrideProviders);
        }
    }
}
