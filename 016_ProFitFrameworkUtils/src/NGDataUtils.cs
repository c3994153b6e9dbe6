/*
 * Holds process-wide data access for the fitting framework. A single repository container is built
 * from the common data path and a catalog id that callers must set first. On top of that
 * container, the class builds marketed hearing-aid configurations, works out the next firmware
 * update path for a device together with its resolved target configuration, and lists the
 * available voice-language data sets. Every public member except the catalog-id accessors reaches
 * the container, so SetCatalogId has to run before any of them.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using PRINOZO.Common.DataAccess;
using PRINOZO.Common.DataAccess.Discovery;
using PRINOZO.Common.Extensions.System;
using PRINOZO.Common.Logging;

using PRINOZO.TeldeLia.DataAccess;
using PRINOZO.TeldeLia.DataAccess.SQLite.ConnectionProvider;
using PRINOZO.TeldeLia.Definition.ProductStructures;

using PRINOZO.CalteVo.FirmwareServices.DeviceFirmwareUpdate.Factory;

using ProFit.Framework.Components;
using ProFit.Framework.Configuration;
using ProFitStringEnums;

using PRINOZO.Common.ComponentFramework.Data;
using PRINOZO.Common.ComponentFramework.Utils;
using PRINOZO.Common.DataAccess.VoiceIndicatorLanguage;
using PRINOZO.Common.Definition.FirmwareStructures;
using PRINOZO.Common.Serialization;
using PRINOZO.TeldeLia.ComponentFramework.Data;
using VoicePhraseGeneration = PRINOZO.Common.DataAccess.VoiceIndicatorLanguage.VoicePhraseGeneration;


namespace ProFit.Framework.Utils
{
    public static class NGDataUtils
    {
        #region Device Configuration

        private static PRINOZO.Common.DataAccess.RepositoryContainer _repositoryContainer;
        /// <summary>
        /// Builds the container on first access through ThreadSafe.LazyInit and keeps it in
        /// _repositoryContainer. The factory reads _catalogId at the moment it runs, and throws
        /// InvalidOperationException if SetCatalogId has not been called yet.
        /// </summary>
        public static PRINOZO.Common.DataAccess.RepositoryContainer RepositoryContainer =>
            ThreadSafe.LazyInit(ref _repositoryContainer, () =>
            {
                if (_catalogId == int.MinValue)
                {
                    throw new InvalidOperationException(
                        "This code need to be refactored.  Cannot ask for the RepositoryContainer before setting the CatalogId.");
                }
                var commonDataPath = TeldeLiaDataPath.CommonInstance;
                var rdm = new DefaultSQLiteReflectionDiscovery(commonDataPath);
                var context = new RepositoryBindingContext(commonDataPath, catalogId: _catalogId);
                return rdm.CreateDataAccessBundle(context); 
            });
        /// <summary>
        /// int.MinValue marks the catalog id as not yet set; GetCatalogId returns that value until
        /// SetCatalogId runs.
        /// </summary>
        private static int _catalogId = int.MinValue;
        public static void SetCatalogId(int catalogId)
        {
            _catalogId = catalogId;
        }

        public static int GetCatalogId()
        {
            return _catalogId;
        }
        
        /// <summary>
        /// Needs the repository container, so it fails in the same way as RepositoryContainer when
        /// no catalog id has been set.
        /// </summary>
        public static IMarketedHearingAidConfiguration GetMarketedConfiguration(this IMarketedHearingAidConfigurationKey marketedHearingAidConfigurationKey)
        {
            return MarketedHearingAidConfigurationFactory.Common.CreateMarketedHearingAidConfiguration(marketedHearingAidConfigurationKey, RepositoryContainer);
        }

        /// <summary>
        /// Returns null when updates are disabled for the current audience, when no allowed path
        /// exists, or when the chosen path is null. Otherwise it returns a path from the current
        /// firmware to the first allowed target, or to the target picked by the override setting.
        /// The target's marketed configuration is filled in only when every lookup succeeds and is
        /// null otherwise.
        /// </summary>
        public static IProductUpdatePath GetNextFirmwareUpdatePath(IMarketedHearingAidConfiguration hearingAidConfig, FirmwareVersion firmwareVersion)
        {
            var logger = Logger.Common().BindCategory("DFU");

            // There should be no updates when connected to GallaVik Commercial via anything but ConnectivityManager
            // In particular, we've been asked to skip DFU checks from the EMSO-like WorkFlows Widget updates, seen in ScanNGoRCIC
            // However, there's no good place to halt the update check currently, so we will make a targeted patch here
            if (TranslationContext.CurrentTargetAudience.Equals("GallaVik Commercial", StringComparison.OrdinalIgnoreCase))
            {
                logger.Info("DFU is intentionally disabled for " + TranslationContext.CurrentTargetAudience);
                return null;
            }

            IReadOnlyCollection<ProductUpdateDataRecord> updates =
                SlimMarketedHearingAidConfigurationDataProviderUpdatePathFilter.Common.GetUpdatePathsForDeviceAllowedByDataProvider(RepositoryContainer, firmwareVersion, hearingAidConfig.ToMarketedHearingAidConfigurationKey(), null);
            // Falls back to "None" when the query returns null or an empty list; this string is
            // used only in log messages.
            var targetVersionString = updates?.FirstOrDefault()?.TargetFirmwareVersionString ?? "None";
            logger.Info($"Found {updates?.Count ?? 0} allowed update paths defined by Melverex for source firmware version {firmwareVersion}, target: {targetVersionString}.");

            // Treats both a null result and an empty collection as having no update.
            if (updates?.Any() != true)
                return null;

            var firstPath = updates.First();

            // Prepare for the override to go out after official Melverex updates
            var overrideTargetFirmwareVersion =
                AppConfigSettings.GetAppSettingFromAnywhere("OverridePreferredFirmwareUpdateTargetVersion");

            // Prepare for the ability to override the update target via an app.config
            if
                (!string.IsNullOrEmpty(overrideTargetFirmwareVersion) &&
                 FirmwareUpdatePathOverrideMatcher.TryPickUpdatePathWithFirmwareVersionMatchingPattern(
                     updates,
                     overrideTargetFirmwareVersion,
                     out var selectedPath))
            {
                firstPath = selectedPath;
            }

            // A null entry at the head of the list is reported as a restricted update and yields
            // no path.
            if (firstPath == null)
            {
                if (updates.Any())
                {
                    logger.Info("The update to " + targetVersionString + " is currently restricted.");
                }
                return null;
            }

            // Resolve the LPI version to the actual target HA in order to have full marketed information.
            IMarketedHearingAidConfiguration targetMarketedHa = null;
            if (firstPath.TargetLogicalParameterInterfaceVersion != null)
            {
                // Lists every configuration for the target LPI version across all hardware
                // parameter set styles. It then keeps the first one whose tier, matrix, style,
                // circuit configuration name, product profile (compared ignoring case) and
                // hardware parameter set style all equal the source device's values.
                IHearingAidConfiguration targetHa =
                    GetAllHearingAidConfigurationsForLpiVersion(
                            new LogicalParameterInterfaceVersion(firstPath.TargetLogicalParameterInterfaceVersion
                                .ToString()))
                        .FirstOrDefault(haConfig =>
                            haConfig.Tier == hearingAidConfig.Tier &&
                            haConfig.Matrix == hearingAidConfig.Matrix &&
                            haConfig.Style == hearingAidConfig.Style &&
                            haConfig.CircuitConfiguration.Name.Equals(hearingAidConfig.CircuitConfiguration.Name) &&
                            haConfig.ProductProfile.Equals(hearingAidConfig.ProductProfile,
                                StringComparison.OrdinalIgnoreCase) &&
                            haConfig.HardwareParameterSetStyle == hearingAidConfig.HardwareParameterSetStyle);

                if (targetHa != null)
                {
                    // find the MarketedConfiguration key for the source HA and change only the hearingaidId...
                    var instrumentRepository = RepositoryContainer.GetRepository<IInstrumentConfigurationProvider>();

                    // Only a marketing configuration from the source device's catalog counts, so
                    // the target stays in the same catalog as the device being updated.
                    var hacounterpart =
                        MarketedHearingAidConfigurationFactory.Common.GetAllMarketingConfigurationsForHearingAidConfiguration(targetHa.HearingAidConfigurationId, instrumentRepository)
                            .FirstOrDefault(c => c.CatalogId == hearingAidConfig.CatalogId);

                    if (hacounterpart != null)
                    {
                        // Takes catalog, marketing line, configuration id and CROS type from the
                        // target counterpart, but keeps side and hardware parameter set style from
                        // the source device.
                        var key = new MarketedHearingAidConfigurationKey(
                            hacounterpart.CatalogId,
                            hacounterpart.MasterMarketingLineId,
                            hacounterpart.HearingAidConfigurationId,
                            hacounterpart.CrosDeviceType,
                            hearingAidConfig.Side,
                            hearingAidConfig.HardwareParameterSetStyle);

                        targetMarketedHa = MarketedHearingAidConfigurationFactory.Common.CreateMarketedHearingAidConfiguration(key, RepositoryContainer);
                    }
                }
            }

            // The source side pairs the current firmware with the source configuration, and the
            // target side pairs the path's target version with the resolved configuration, which
            // may be null. A missing label key is replaced by a fixed placeholder string.
            return new ProductUpdatePath((UpdateUrgency)firstPath.UpdateUrgency, firstPath.LabelStringKey ?? "UnusedForDfu_RemoveOnceProFitStopsUsingLegacyFFUTypes",
                new MarketedFirmwareVersion(
                    firmwareVersion,
                    hearingAidConfig),
                new MarketedFirmwareVersion(
                    firstPath.TargetVersion,
                    targetMarketedHa));
        }

        /// <summary>
        /// Get all hearing aid configurations matching a given logical parameter interface (LPI) version.
        /// </summary>
        /// <param name="lpiVersion"> The logical parameter interface (LPI) version. </param>
        /// <returns> A list of all HaConfigs (catalogId not included) matching the LPI version. </returns>
        private static IReadOnlyList<IHearingAidConfiguration> GetAllHearingAidConfigurationsForLpiVersion(LogicalParameterInterfaceVersion lpiVersion)
        {
            // Passes includeAllHardwareParameterSetStyles: true, so the caller has to do the
            // hardware-style filtering itself.
            var instrumentRepository = RepositoryContainer.GetRepository<IInstrumentConfigurationProvider>();

            return HearingAidConfigurationFactory.Common.GetAllHearingAidConfigurationsForLpiVersion(
                lpiVersion, includeAllHardwareParameterSetStyles: true, dataProvider: instrumentRepository);
        }

        #endregion

        #region Data Assets

        /// <summary>
        /// Built once on first read, from Gen2 voice sets only, and cached in _voiceLanguages.
        /// Unlike RepositoryContainer, this cache is filled without ThreadSafe.LazyInit.
        /// </summary>
        public static IReadOnlyList<VoiceLanguageData> VoiceLanguageDataCollection
        {
            get
            {
                if (_voiceLanguages == null)
                {
                    var voiceLanguageDataRepository =
                        RepositoryContainer.GetRepository<IVoiceLanguageDataProvider>();

                    // The HashSet drops entries that compare equal as VoiceLanguageData. The list
                    // order follows the set's enumeration, not the order the repository returned
                    // the sets in.
                    var voices = new HashSet<VoiceLanguageData>();
                    foreach (IVoiceSet vSet in voiceLanguageDataRepository.GetAvailableVoiceSets(VoicePhraseGeneration.Gen2))
                    {
                        voices.Add(new VoiceLanguageData(vSet));
                    }
                    _voiceLanguages = voices.ToList(voices.Count);
                }
                return _voiceLanguages;
            }
        }

        private static IReadOnlyList<VoiceLanguageData> _voiceLanguages;

        #endregion
    }
}
