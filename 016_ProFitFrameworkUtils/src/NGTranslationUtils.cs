using System;
using System.Linq;
using System.Runtime.CompilerServices;
using ProFit.Framework.Components;
using PRINOZO.App.Resources.Main;
using PRINOZO.Common.ComponentFramework.Data;
using PRINOZO.Common.Extensions.System;
using PRINOZO.TeldeLia.Definition.ProductStructures;
using PRINOZO.TeldeLia.DataAccess;
using PRINOZO.VirtualFitting.ComponentFramework.Data;
using PRINOZO.VirtualFitting.Features.Framework.Adjustments;
using PRINOZO.VirtualFitting.Features.Meco.Implementation;
using PRINOZO.VirtualFitting.HearingAid;
using ProFitStringEnums;
using PRINOZO.Fitting.HearingAid;
using PRINOZO.Resources;
using DORMEREX2StringKeys = PRINOZO.Resources.DORMEREX2StringKeys;
using PRINOZO.TeldeLia.ComponentFramework.Data;
using PRINOZO.VirtualFitting.Features;
using PRINOZO.VirtualFitting.Features.FittingConfiguration;
using PRINOZO.VirtualFitting.Features.Meco;

namespace ProFit.Framework.Utils
{
    /// <summary>
    /// Translation functions for the NG architecture.
    /// </summary>
    public static class NGTranslationUtils
    {
        /// <summary>
        /// The translation interface for Melverex strings using the current translation context.
        /// </summary>
        public static readonly ITranslations MelverexTranslations = GetMelverexTranslationsForAudience(TranslationContext.CurrentTargetAudience, TranslationContext.CurrentLocale);

        /// <summary>
        /// The translation interface for DORMEREX strings using the current translation context.
        /// </summary>
        public static readonly ITranslations Dormerex2Translations = GetDormerex2TranslationsForAudience(TranslationContext.CurrentTargetAudience, TranslationContext.CurrentLocale);

        /// <summary>
        /// These English "Default" instances are created on first use and cached for the life of
        /// the process. The check-then-assign in the getters is not locked, so concurrent first
        /// calls may each build an instance, and the last one assigned is kept.
        /// </summary>
        private static ITranslations _normalizedMelverexTranslations;
        private static ITranslations _normalizedDormerex2Translations;

        /// <summary>
        /// Gets an ITranslations for the given target audience and locale that can be used for Melverex translations.
        /// </summary>
        /// <param name="targetAudience">The target audience.</param>
        /// <param name="locale">The locale.</param>
        /// <returns>An ITranslations for the given target audience and locale, or for Default and EN if the English string override is specified.</returns>
        public static ITranslations GetMelverexTranslationsForAudience(string targetAudience, string locale)
        {
            // With the English override on, both the audience and the locale are replaced, so the
            // caller's values are ignored.
            if (TranslationContext.OverrideWithEnglishStrings())
            {
                targetAudience = "Default";
                locale = "en";
            }

            return new MelverexTranslations(targetAudience, locale, TeldeLiaDataPath.CommonInstance);
        }

        /// <summary>
        /// Gets an ITranslations for the given target audience and locale that can be used for Prinozo translations.
        /// </summary>
        /// <param name="targetAudience">The target audience.</param>
        /// <param name="locale">The locale.</param>
        /// <returns>An ITranslations for the given target audience and locale, or for Default and EN if the English string override is specified.</returns>
        public static ITranslations GetDormerex2TranslationsForAudience(string targetAudience, string locale)
        {
            if (TranslationContext.OverrideWithEnglishStrings())
            {
                targetAudience = "Default";
                locale = "en";
            }

            // PRINOZO strings are read from the "DORMEREX2Translations" subfolder of the common data path,
            // while Melverex translations are given the data-path object itself.
            return new DORMEREX2Translations(targetAudience, locale, System.IO.Path.Combine(TeldeLiaDataPath.CommonInstance.GetCommonDataPath(), "DORMEREX2Translations"));
        }

        private static ITranslations NormalizedMelverexTranslations
        {
            get
            {
                if (_normalizedMelverexTranslations == null)
                {
                    _normalizedMelverexTranslations = new MelverexTranslations("Default", "en", TeldeLiaDataPath.CommonInstance);
                }

                return _normalizedMelverexTranslations;
            }
        }

        private static ITranslations NormalizedDormerex2Translations
        {
            get
            {
                if (_normalizedDormerex2Translations == null)
                {
                    _normalizedDormerex2Translations = new DORMEREX2Translations("Default", "en", System.IO.Path.Combine(TeldeLiaDataPath.CommonInstance.GetCommonDataPath(), "DORMEREX2Translations"));
                }

                return _normalizedDormerex2Translations;
            }
        }

        /// <summary>
        /// Gets a Melverex string for the given string key.
        /// </summary>
        /// <param name="key">The key.</param>
        /// <returns>The Melverex translated string for the key in the current language, or the string key if the string is not found.</returns>
        public static string GetMelverexString(this string key)
        {
            return GetString(k => MelverexTranslations.GetString(k), key);
        }

        /// <summary>
        /// Gets a Melverex string for the given string key which is the normalized language.
        /// </summary>
        /// <param name="key">The key.</param>
        /// <returns>The Melverex translated string for the key in the normalized English language, or the string key if the string is not found.</returns>
        public static string GetNormalizedMelverexString(string key)
        {
            return GetString(k => NormalizedMelverexTranslations.GetString(k), key);
        }

        /// <summary>
        /// Gets a Prinozo string for the given DORMEREX2StringKeys.
        /// </summary>
        /// <param name="key">The key.</param>
        /// <returns>The Prinozo translated string for the key in the current language, or the string key if the string is not found.</returns>
        public static string GetDormerex2String(DORMEREX2StringKeys key)
        {
            return GetDormerex2String(key.ToString());
        }

        /// <summary>
        /// Gets a Prinozo string for the given string key.
        /// </summary>
        /// <param name="key">The key.</param>
        /// <returns>The Prinozo translated string for the key in the current language, or the string key if the string is not found.</returns>
        public static string GetDormerex2String(string key)
        {
            return GetString(k => Dormerex2Translations.GetString(k), key);
        }

        /// <summary>
        /// Gets the localized and normalized string of a given string key.
        /// </summary>
        /// <param name="key">The key.</param>
        /// <returns>A tuple of the Prinozo localized string of the given key and the normalized english version.</returns>
        public static (string LocalizedString, string NormalizedString) GetLocalizedAndNormalizedDormerex2String(string key)
        {
            return (GetString(k => Dormerex2Translations.GetString(k), key),
                    GetString(k => NormalizedDormerex2Translations.GetString(k), key));
        }

        /// <summary>
        /// Every lookup runs through this one lock on the type, so translation calls from different
        /// threads are serialized.
        /// </summary>
        private static string GetString(Func<string, string> getStringFunc, string key)
        {
            try
            {
                // The PRINOZO GetString method is not thread safe.
                lock (typeof(NGTranslationUtils))
                {
                    // A null or blank key throws inside the try. The catch then turns that into an
                    // empty string, so callers get "" instead of an exception.
                    key.ThrowIfNullOrWhiteSpace(nameof(key));

                    return getStringFunc.Invoke(key);
                }
            }
            catch (Exception e)
            {
                if (string.IsNullOrWhiteSpace(key))
                {
                    return string.Empty; // The MECO Robot was passing null strings in sometimes.
                }

                // Any failure with a non-blank key is rethrown. "throw e" resets the stack trace
                // to this method.
                throw e;
            }
        }

        /// <summary>
        /// Gets the position label string in the current language from the Melverex string database that corresponds to the provided position (i.e. "Moderate", "Automatic", etc).
        /// </summary>
        /// <typeparam name="T">The type of the position.</typeparam>
        /// <param name="adj">The adjustment.</param>
        /// <param name="position">The position of the adjustment.</param>
        /// <returns>The localized string from Melverex.</returns>
        public static string GetLocalizedPositionLabelString<T>(IAdjustment<T> adj, T position)
        {
            return GetPositionLabelString(adj, position, false);
        }

        /// <summary>
        /// Gets the position label string in the normalized language from the Melverex string database that corresponds to the provided position (i.e. "Moderate", "Automatic", etc).
        /// </summary>
        /// <typeparam name="T">The type of the position.</typeparam>
        /// <param name="adj">The adjustment.</param>
        /// <param name="position">The position of the adjustment.</param>
        /// <returns>The normalized string from Melverex.</returns>
        public static string GetNormalizedPositionLabelString<T>(IAdjustment<T> adj, T position)
        {
            return GetPositionLabelString(adj, position, true);
        }

        /// <summary>
        /// Gets the position tooltip string in the current language from the Melverex string database that corresponds to the provided position (i.e. "Moderate", "Automatic", etc).
        /// </summary>
        /// <typeparam name="T">The type of the position.</typeparam>
        /// <param name="adj">The adjustment.</param>
        /// <param name="position">The position of the adjustment.</param>
        /// <returns>The localized string from Melverex.</returns>
        public static string GetPositionTooltipString<T>(IAdjustment<T> adj, T position)
        {
            // there may be an override
            if (adj.PositionMap[position] is IToolTipOverride toolTipOverride)
            {
                // If the override says the text is already provided, ToolTipStringKey holds
                // display text and is returned as is, without a lookup.
                if (!toolTipOverride.PositionStringAlreadyProvided)
                {
                    return GetStringFromMelverexOrInspire(toolTipOverride.ToolTipStringKey, false);
                }

                return toolTipOverride.ToolTipStringKey;
            }

            // Without an override, the tooltip key is the position's label key plus "_ToolTip",
            // e.g. "Moderate" becomes "Moderate_ToolTip".
            return GetStringFromMelverexOrInspire(
                GetToolTipStringKeyFromPositionStringKey(adj.PositionMap[position].LabelStringKey),
                false);
        }

        private static string GetPositionLabelString<T>(IAdjustment<T> adj, T position, bool normalized)
        {
            string longLabelStringKey = adj.PositionMap[position].LabelStringKey;
            if (string.IsNullOrWhiteSpace(longLabelStringKey))
            {
                // With no label key, enum and string-enumeration positions show as a "z_" marker
                // plus the position name, e.g. "z_Automatic". Other types show their plain
                // ToString().
                return (position is StringEnumerationBase || typeof(T).IsEnum) ? $"z_{position}" : position.ToString();
            }
            
            // An override on either the adjustment or its position map means the label key is
            // already display text, so it is returned untranslated.
            if (((adj as IStringKeyOverride)?.PositionStringAlreadyProvided == true) || 
                ((adj.PositionMap as IStringKeyOverride)?.PositionStringAlreadyProvided == true))
            {
                return longLabelStringKey;
            }

            string positionLabelString = GetStringFromMelverexOrInspire(longLabelStringKey, normalized);

            if (!string.IsNullOrWhiteSpace(positionLabelString))
            {
                return positionLabelString;
            }
            
            // Falls back to the raw key when neither string source returns text.
            return longLabelStringKey;
        }

        private static string GetStringFromMelverexOrInspire(string key, bool normalized)
        {
            var stringFromMelverexOrInspire = string.Empty;
            // A blank key skips both lookups and returns an empty string.
            if (!string.IsNullOrWhiteSpace(key))
            {
                // Melverex is tried first. UITranslator is asked only when Melverex returns blank, and
                // goes through the same lock and blank-key handling.
                stringFromMelverexOrInspire = normalized ? GetNormalizedMelverexString(key) : GetMelverexString(key);

                if (string.IsNullOrWhiteSpace(stringFromMelverexOrInspire))
                {
                    stringFromMelverexOrInspire = GetString(k => normalized ? UITranslator.GetNormalizedString(k) : UITranslator.GetString(k), key);
                }
            }

            return stringFromMelverexOrInspire;
        }

        /// <summary>
        /// Gets the tool tip string key associated with the provided position label string key.
        /// </summary>
        /// <param name="adjustmentLabelStringKey">The position string key.</param>
        /// <returns>The tool tip string key.</returns>
        public static string GetToolTipStringKeyFromPositionStringKey(string adjustmentLabelStringKey)
        {
            // Invariant formatting keeps the key independent of the current culture.
            return FormattableString.Invariant($"{adjustmentLabelStringKey}_ToolTip");
        }

        /// <summary>
        /// Gets the final, marketed product name based on the string from Melverex for a given configuration.
        /// </summary>
        /// <param name="marketedHearingAidConfiguration">The hearing aid configuration.</param>
        /// <param name="vha">The configured virtual hearing aid.</param>
        /// <returns>The marketed product name of the configuration.</returns>
        public static string GetMarketedProductName(
            this IMarketedHearingAidConfiguration marketedHearingAidConfiguration,
            IVirtualHearingAid vha)
        {
            // A hearing aid without a fitting configuration feature gets neither the demo nor the
            // SCIF suffix.
            return GetMarketedProductName(marketedHearingAidConfiguration,
                vha.GetComponent<IFittingConfigurationFeature>()?.IsDemoUnit ?? false,
                vha.GetComponent<IFittingConfigurationFeature>()?.IsScifAllowed ?? false);
        }

        /// <summary>
        /// Gets the final, marketed product name based on the string from Melverex for a given configuration.
        /// </summary>
        /// <param name="marketedHearingAidConfiguration">The hearing aid configuration.</param>
        /// <param name="isDemoUnit">True if the configuration is a demo.</param>
        /// <param name="isScifAllowed">True if the configuration is a SCIF unit.</param>
        /// <returns>The marketed product name of the configuration.</returns>
        public static string GetMarketedProductName(
            IMarketedHearingAidConfiguration marketedHearingAidConfiguration,
            bool isDemoUnit,
            bool isScifAllowed)
        {
            var startingMarketedProductName =
                GetMelverexString(marketedHearingAidConfiguration.MarketedProductNameStringKey);

            if (string.IsNullOrWhiteSpace(startingMarketedProductName))
            {
                // A missing name shows the translated "undefined" label in square brackets.
                startingMarketedProductName = FormattableString.Invariant(
                    $"[{UITranslator.GetString(ProFitStringEnums.ProFitStringKeys.UndefinedLabelStringKey)}]");
            }

            // The demo suffix is applied first and the SCIF format then wraps that result, so with
            // both flags set the SCIF format's output contains the demo-formatted name.
            if (isDemoUnit)
            {
                startingMarketedProductName = string.Format(
                    System.Globalization.CultureInfo.InvariantCulture,
                    UITranslator.GetString(ProFitStringKeys.DemoSuffixFormatStringKey),
                    startingMarketedProductName);
            }

            if (isScifAllowed)
            {
                startingMarketedProductName = string.Format(
                    System.Globalization.CultureInfo.InvariantCulture,
                    UITranslator.GetString(ProFitStringKeys.SCIFSuffixFormatStringKey),
                    startingMarketedProductName);
            }

            return startingMarketedProductName;
        }

        /// <summary>
        /// Gets the marketed product series based on the string from Melverex for a given configuration.
        /// </summary>
        /// <param name="marketedHearingAidConfiguration">The hearing aid configuration.</param>
        /// <returns>The marketed product series of the configuration.</returns>
        public static string GetMarketedProductSeries(
            this IMarketedHearingAidConfiguration marketedHearingAidConfiguration)
        {
            var productSeriesStringKey = marketedHearingAidConfiguration.MarketedProductSeriesStringKey;
            // Without a series key, the raw ProductProfile is shown untranslated.
            var productSeries = !string.IsNullOrWhiteSpace(productSeriesStringKey)
                ? GetMelverexString(productSeriesStringKey)
                : marketedHearingAidConfiguration.ProductProfile;
            if (string.IsNullOrWhiteSpace(productSeries))
            {
                productSeries = FormattableString.Invariant(
                    $"[{UITranslator.GetString(ProFitStringEnums.ProFitStringKeys.UndefinedLabelStringKey)}]");
            }

            return productSeries;
        }

        /// <summary>
        /// Gets the marked product name and series for PC
        /// For PC:
        /// 1. For HA in SOWD & SCIF mode, show [Demo] & [SCIF]
        /// 2. For HA from FHS, no demo/scif suffix is needed. (HA from FHS, no fitting configuration feature)
        /// </summary>
        /// <param name="marketedHearingAidConfigurationKey">The key of the hearing aid configuration.</param>
        /// <returns>The marketed product name and series.</returns>
        public static (string productName, string productSeries) GetMarketedProductAndSeriesNamesAsZenrovioUsa(this IMarketedHearingAidConfigurationKey marketedHearingAidConfigurationKey)
        {
            var resource = new ProductResources(NGDataUtils.RepositoryContainer);

            return resource.GetMarketedProductAndSeriesNamesAsZenrovioUsa(marketedHearingAidConfigurationKey, TeldeLiaDataPath.CommonInstance);
        }

        /// <summary>
        /// Gets the final, marketed style name based on the string from Melverex for a given configuration and fitting size.
        /// </summary>
        /// <param name="marketedHearingAidConfiguration">The hearing aid configuration.</param>
        /// <param name="fitDepth">The fitting size of the configuration.</param>
        /// <returns>The marketed style name of the configuration.</returns>
        public static string GetMarketedStyleName(
            this IMarketedHearingAidConfiguration marketedHearingAidConfiguration,
            FitDepth fitDepth)

        {
            var productResources = new ProductResources(NGDataUtils.RepositoryContainer);
            ProductResources.MarketedStyleParts marketedStyleParts = productResources.GetMarketedStyle(marketedHearingAidConfiguration, fitDepth);
            // Only the style key is translated; the suffix is appended as given.
            return GetMelverexString(marketedStyleParts.StyleStringKey) + marketedStyleParts.StyleSuffix;
        }

        /// <summary>
        /// Gets a synonym string for a given feature.
        /// </summary>
        /// <param name="synonym">The feature interested in getting the synonym for.</param>
        /// <param name="hac"><see cref="IHearingAidController"/> for the hearing aid.</param>
        /// <param name="normalized">True if should pass back the normalized string.</param>
        /// <returns>A string, or exception if feature not handled.</returns>
        /// <exception cref="NotImplementedException">If the feature is not handled.</exception>
        public static string GetSynonym(Synonyms synonym, IHearingAidController hac, bool normalized = false)
        {
            // A null controller gives a null vha. The tier-based cases then throw when GetTier
            // reads its configuration.
            IVirtualHearingAid vha = hac?.VirtualHearingAid;

            string GetString(ProFitStringKeys stringKey)
            {
                return normalized ? UITranslator.GetNormalizedString(stringKey) : UITranslator.GetString(stringKey);
            }

            switch (synonym)
            {
                case Synonyms.DirectionalSystemName:
                    return GetString(IsMidLevelOrHigher(vha)
                        ? ProFitStringKeys.AdjustmentCategoryLabelLeftRightBalanceStringKey : ProFitStringKeys.NoiseRedDirectSystemNameStringKey);
                case Synonyms.FeedbackCancellerName:
                case Synonyms.FeedbackCancellerLongName:
                    // Both feedback synonyms resolve the same way; the two keys differ only by
                    // tier.
                    return GetString(IsMidLevelOrHigher(vha)
                        ? ProFitStringKeys.FeedbackCancellerNameStringKey : ProFitStringKeys.FeedbackCancelerNameStringKey);
                case Synonyms.MechanicalSounds:
                    return GetString(FeatureUtils.SupportsMNR(vha) ? ProFitStringKeys.ImpulseNoiseLabelStringKey : ProFitStringKeys.MechanicalSoundsLabelStringKey);
                case Synonyms.MonauralNoiseReductionLabel:
                    return GetString(ProFitStringKeys.SoundProcessingMonaulNoiseReductionLabelStringKey);
                case Synonyms.NoiseSystemNameBase:
                    return GetString(FeatureUtils.SupportsMNR(vha) ? ProFitStringKeys.NoiseProcessorNameConsistentNoiseStringKey : ProFitStringKeys.NoiseSysNameBaseStringKey);
                case Synonyms.StreamBoostLabel:
                    return GetString(ProFitStringKeys.MECOBluetoothAudioStreamingStereoLabelStringKey);
                case Synonyms.VoiceIQLabel:
                    return GetString(IsMidLevelOrHigher(vha)
                        ? ProFitStringKeys.SoundProcessingVoicePriorityLabelStringKey : ProFitStringKeys.SoundProcessingAdaptivePlusLabelStringKey);
                case Synonyms.FastCompressorLabel:
                    return GetString(GetFastCompressorLabelStringKey(vha));
                case Synonyms.MidFrequencyManagement:
                    return GetString(ProFitStringKeys.ID_MidFrequencyManagementSettings);
                case Synonyms.EnvironmentManager:
                    return GetString(ProFitStringKeys.UIToolsEnvironmentManagerTabCaption);
                case Synonyms.SpatialAwareness:
                    return GetString(ProFitStringKeys.A_CO_SpatialAdaptation);
                default:
                    // Every Synonyms value without a case throws, so adding an enum member needs a
                    // case here.
                    throw new NotImplementedException(string.Format(
                        System.Globalization.CultureInfo.InvariantCulture,
                        "GetTranslatedSynonym called with unexpected synonym: {0}",
                        synonym));
            }
        }

        /// <summary>
        /// Gets the key for the fast compressor label.
        /// </summary>
        /// <param name="vha"><see cref="IVirtualHearingAid"/> for getting key.</param>
        /// <returns><see cref="ProFitStringKeys"/> for fast compressor.</returns>
        public static ProFitStringKeys GetFastCompressorLabelStringKey(IVirtualHearingAid vha)
        {
            MecoFastCompressorLabelOption? fastCompressorLabel = vha?.GetComponent<IMecoFeature>()?.FastCompressorLabel;
            // A missing MECO feature or a null hearing aid falls through to the generic compressor
            // key, the same result as the DnnDualCompressor option.
            if (fastCompressorLabel.HasValue)
            {
                switch (fastCompressorLabel.Value)
                {
                    case MecoFastCompressorLabelOption.ConsonantEnhancement:
                        return ProFitStringKeys.CommonNoiseLabelStringKey;
                    case MecoFastCompressorLabelOption.DualCompressor:
                        return ProFitStringKeys.CommonImpulseNoisesStringKey;
                    case MecoFastCompressorLabelOption.DnnDualCompressor:
                        return ProFitStringKeys.AdjustmentCategoryCompressorStringKey;
                }
            }

            return ProFitStringKeys.AdjustmentCategoryCompressorStringKey;
        }

        /// <summary>
        /// Gets tier for a given virtual hearing aid.  The virtual hearing aid contains the configuration.
        /// </summary>
        /// <param name="vha"><see cref="IVirtualHearingAid"/> for which we want the tier.</param>
        /// <returns><see cref="Tier"/> for the vha.</returns>
        private static Tier GetTier(IVirtualHearingAid vha)
        {
            return vha.HearingAidConfiguration.Tier;
        }

        /// <summary>
        /// Checks whether the tier of an <see cref="IVirtualHearingAid"/> is mid level or higher.
        /// </summary>
        /// <param name="vha"><see cref="IVirtualHearingAid"/> to check.</param>
        /// <returns>True if the tier is flagship, mid level or high end.</returns>
        private static bool IsMidLevelOrHigher(IVirtualHearingAid vha)
        {
            var tier = GetTier(vha);
            // Any tier not listed here, including tiers added later, counts as below mid level.
            return tier == Tier.Flagship ||
                   tier == Tier.MidLevel ||
                   tier == Tier.HighEnd;
        }
    }
}
