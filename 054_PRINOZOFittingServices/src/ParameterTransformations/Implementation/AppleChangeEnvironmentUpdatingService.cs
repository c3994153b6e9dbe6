/*
 * Writes a program name ("Memory_Name") and a program category ("ProgramCategory") for each
 * environment preset into the instrument values it is given. TransformParameters returns early
 * unless parameter access exists, Memory_Name exists at index 0 and the incoming values touch at
 * least one watched identifier. UpdateDuplicateEnvironmentNames then builds one name per preset: a
 * spoken indicator phrase, a translated environment name, or the other side's name for arbitration
 * environments. It numbers repeated names and shortens them to what quantization allows.
 * Categories come from the environment mapping, and UpdateModeledInstrumentValues writes both into
 * the same collection, which is returned.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using PRINOZO.Common.ComponentFramework;
using PRINOZO.Common.ComponentFramework.Data;
using PRINOZO.Common.DataAccess.VoiceIndicatorLanguage;
using PRINOZO.Common.Parameters;
using PRINOZO.Fitting.Services.Framework;
using PRINOZO.VirtualFitting.ComponentFramework.Data;
using PRINOZO.VirtualFitting.Features.Environments;
using PRINOZO.VirtualFitting.Features.Indicators;
using PRINOZO.VirtualFitting.Features.ParameterTransformations;
using PRINOZO.VirtualFitting.Services;

namespace PRINOZO.Fitting.Services.ParameterTransformations.Implementation
{
    public class AppleChangeEnvironmentUpdatingService : IParameterTransformingFittingService
    {
        #region Fields
        [NeedsDependency]
        private readonly IEnvironmentsFeature _environmentsFeature;
        [NeedsDependency(Required = false)]
        private readonly FCP.Parameters.Interfaces.IDigitalParameterAccess _digitalParameterAccess;
        [NeedsDependency]
        private readonly IIndicatorsFeature _indicatorsFeature;
        [NeedsDependency]
        private readonly IPresetConfiguration _presetConfiguration;
        /// <summary>
        /// Read only for arbitration environments; GetEnvironmentName checks it for null before
        /// use.
        /// </summary>
        [VirtualFitting.Binaural.Framework.NeedsBinauralDependency]
        private readonly IEnvironmentsFeature _otherSideEnvironmentsFeature;
        [NeedsDependency(Required = false)]
        private readonly IEnvironmentNameTranslatorService _environmentNameTranslatorFittingService;

        private const string MdaEnvironmentParameterIdentifier = "MDA_MemoryEnvironment";
        private const string AppleEnvironmentParameterIdentifier = "Memory_Name";
        private const string AppleCategoriesParameterIdentifier = "ProgramCategory";

        /// <summary>
        /// Several environments share a category: Restaurant and Crowd both give Restaurant, and
        /// Theatre and Music both give Concert. Any environment not listed falls back to Default in
        /// ConvertEnvironmentNameToAppleCategory.
        /// </summary>
        private readonly Dictionary<EnvironmentName, AppleProgramCategory> _environmentNameAppleProgramCategoriesMapping = new Dictionary
            <EnvironmentName, AppleProgramCategory>
        {
            {EnvironmentName.Restaurant, AppleProgramCategory.Restaurant}, 
            {EnvironmentName.Crowd, AppleProgramCategory.Restaurant},
            {EnvironmentName.Traffic, AppleProgramCategory.Car},
            {EnvironmentName.Theatre, AppleProgramCategory.Concert},
            {EnvironmentName.Music, AppleProgramCategory.Concert},
            {EnvironmentName.Television, AppleProgramCategory.Television},
            {EnvironmentName.Outdoors, AppleProgramCategory.Outdoors}
        };
        #endregion

        #region Classes, enums, structs
        /// <summary>
        /// The numeric values matter because categories are cast to int and written as parameter
        /// values. The mapping here never yields the streamer values.
        /// </summary>
        public enum AppleProgramCategory
        {
            Default = 1,
            Restaurant = 2,
            Concert = 3,
            Car = 4,
            Outdoors = 5,
            Television = 6,
            TelecoilStreamer = 200,
            TelevisionStreamer = 201,
        }
        #endregion

        #region Public

        public ReadOnlyModeledInstrumentValues TransformParameters(ReadOnlyModeledInstrumentValues instrumentValues)
        {
            // Memory_Name at index 0 serves as the probe for whether the firmware has program
            // names at all. GetProperName later relies on _digitalParameterAccess being non-null,
            // which this guard ensures.
            if (_digitalParameterAccess == null ||
                !_digitalParameterAccess.AvailableSimpleParameterNames.Contains(
                    new ParameterIdentifier(AppleEnvironmentParameterIdentifier, 0)))
            {
                return instrumentValues;
            }

            // All four lists come from the same FeaturePresets, so they are either all null or all
            // built. The ?. chain below therefore yields null only when the presets are null.
            var mdaProgramParameterIdentifiers =
                _environmentsFeature.FeaturePresets
                    ?.PresetIndexes.Select(a => new ParameterIdentifier(MdaEnvironmentParameterIdentifier, a))
                    .ToList();

            var e2ePhoneStreamingModeParameterIdentifier = "StrmE2EPhoneStreamingMode";
            var e2ePhoneStreamingModeParameterIdentifiers =
                _environmentsFeature.FeaturePresets
                    ?.PresetIndexes.Select(a => new ParameterIdentifier(e2ePhoneStreamingModeParameterIdentifier, a))
                    .ToList();

            var indicatorParameterIdentifierPrefix = "EEPROM_Indicator_MemoryChangeTo";
            var indicatorParameterIdentifierSuffix = "PlayAsTone";
            // The preset index goes inside the name rather than into the index argument. For
            // example, preset 2 gives "EEPROM_Indicator_MemoryChangeTo2:PlayAsTone".
            var indicatorParameterIdentifiers =
                _environmentsFeature.FeaturePresets
                    ?.PresetIndexes
                    .Select(
                        a =>
                            new ParameterIdentifier(indicatorParameterIdentifierPrefix + a +
                                                    ":" + indicatorParameterIdentifierSuffix))
                    .ToList();

            var appleEnvironmentParameterIdentifiers =
                _environmentsFeature.FeaturePresets
                    ?.PresetIndexes.Select(a => new ParameterIdentifier(AppleEnvironmentParameterIdentifier, a))
                    .ToList();

            var appleParameterIdentifiers = mdaProgramParameterIdentifiers
                ?.Concat(indicatorParameterIdentifiers)
                .Concat(appleEnvironmentParameterIdentifiers)
                .Concat(e2ePhoneStreamingModeParameterIdentifiers).ToList();

            // Updates that touch none of the watched program, indicator, name or streaming
            // identifiers leave the values untouched.
            if (instrumentValues == null || appleParameterIdentifiers == null ||
                !instrumentValues.Keys.Intersect(appleParameterIdentifiers).Any())
            {
                return instrumentValues;
            }

            var appleEnvironmentNames = UpdateDuplicateEnvironmentNames();

            // ToDictionary throws if two presets share an index.
            var categoriesPerPreset = _environmentsFeature.FeaturePresets.ToDictionary(
                a => a.PresetIndex,
                a => ConvertEnvironmentNameToAppleCategory(a.Environment.Position));

            UpdateModeledInstrumentValues(instrumentValues, categoriesPerPreset, appleEnvironmentNames);

            return instrumentValues;
        }
        #endregion

        #region Private

        private IDictionary<int, string> UpdateDuplicateEnvironmentNames()
        {
            // environmentNames counts how often each name has appeared so far;
            // appleEnvironmentNames maps each preset index to its final name.
            var environmentNames = new Dictionary<string, int>(); 
            var appleEnvironmentNames = new Dictionary<int, string>();
            foreach (var preset in _environmentsFeature.FeaturePresets)
            {
                var environmentName = _indicatorsFeature.SupportsInputReferredSpeechIndicators
                    ? GetIndicatorPhrase(preset.PresetIndex)
                    : GetEnvironmentName(preset.PresetIndex);

                environmentName = environmentName.Replace(", \"\").Replace(", "");

                // A preset whose name comes out empty, such as an arbitration environment with no
                // other-side feature, gets no entry, so its Memory_Name is not written.
                if (!string.IsNullOrEmpty(environmentName))
                {
                    // Names are numbered in preset enumeration order. Three presets named
                    // "Restaurant" become "Restaurant", "Restaurant 2" and "Restaurant 3".
                    if (environmentNames.ContainsKey(environmentName))
                    {
                        environmentNames[environmentName]++;
                        appleEnvironmentNames.Add(preset.PresetIndex,
                            GetProperName(environmentName, " " + environmentNames[environmentName].ToString()));
                    }
                    else
                    {
                        environmentNames.Add(environmentName, 1);
                        appleEnvironmentNames.Add(preset.PresetIndex, GetProperName(environmentName));
                    }
                }
            }

            return appleEnvironmentNames; 
        }

        /// <summary>
        /// Uses the memory-change indicator's phrase only when the indicator exists, uses the
        /// Speech style and is enabled. Otherwise it falls back to the environment name.
        /// </summary>
        private string GetIndicatorPhrase(int presetIndex)
        {
            _indicatorsFeature.FeaturePresets[presetIndex].Indicators.TryGetValue(IndicatorEvent.MemoryChange, out var indicator);

            if (indicator is not null && indicator.IndicatorStyle.Position == IndicatorStyle.Speech && indicator.Enabled.Position)
            {
                // The phrase is translated under an "Adjustment_MemoryChangeIndicatorPhrase_" key.
                // The raw phrase is used when there is no translator or it returns null.
                return _environmentNameTranslatorFittingService?.GetEnvironmentName("Adjustment_MemoryChangeIndicatorPhrase_" + (string)indicator.IndicatorPhrase.Position) ?? (string)indicator.IndicatorPhrase.Position;
            }
            else
            {
                return GetEnvironmentName(presetIndex);
            }
        }

        /// <summary>
        /// Throws if no preset has this index. For arbitration environments, the other side's
        /// environment name is used instead of this side's.
        /// </summary>
        private string GetEnvironmentName(int presetIndex)
        {
            var indicatorEnvironmentName = _environmentsFeature.FeaturePresets
                .First(a => a.PresetIndex == presetIndex).Environment.Position;

            if (indicatorEnvironmentName.EnvironmentType == EnvironmentType.BturArbitration
                || indicatorEnvironmentName.EnvironmentType == EnvironmentType.FirmwareArbitration)
            {
                if (_otherSideEnvironmentsFeature is null)
                { 
                    return string.Empty;
                }
                return GetOtherSideTranslatedMemoryName(presetIndex);
            }
            
            // Auto-streaming presets get a separate translation key; for example, Music in such a
            // preset looks up "Adjustment_Environment_Music_Auto".
            var autoStreamingLabel = _presetConfiguration.AutoStreamingPresets.Contains(presetIndex) ? "_Auto" : string.Empty;
            return _environmentNameTranslatorFittingService?.GetEnvironmentName("Adjustment_Environment_" + (string)indicatorEnvironmentName + autoStreamingLabel) ?? (string)indicatorEnvironmentName; 
        }

        /// <summary>
        /// Returns the name plus suffix, shortened to what the Memory_Name parameter accepts after
        /// quantization. Characters are cut from the base name, never from the suffix, so the
        /// duplicate number survives.
        /// </summary>
        private string GetProperName(string environmentName, string suffix = "")
        {
            var nameWithSuffix = environmentName + suffix;

            var mdaParams = new DigitalInstrumentValues
            {
                {new ParameterIdentifier(AppleEnvironmentParameterIdentifier, 0), nameWithSuffix}
            };
            
            var value = _digitalParameterAccess.QuantizeValues(mdaParams).Values.ElementAt(0).ToString();
            if (value == nameWithSuffix)
            {
                return nameWithSuffix;
            }
            // Only the length of the quantized value is used. For example, "Restaurant" with
            // suffix " 2" quantized to 10 characters loses 2, giving "Restaura 2".
            var charsTruncatedAtEnd = nameWithSuffix.Length - value.Length;
            return environmentName.Substring(0, environmentName.Length - charsTruncatedAtEnd) + suffix;
        }

        /// <summary>
        /// Unmapped environments give Default, which is written as 1.
        /// </summary>
        private AppleProgramCategory ConvertEnvironmentNameToAppleCategory(EnvironmentName environmentName)
        {
            if (!_environmentNameAppleProgramCategoriesMapping.TryGetValue(environmentName,
                out AppleProgramCategory appleCategory))
            {
                appleCategory = AppleProgramCategory.Default;
            }
            return appleCategory;
        }

        private void UpdateModeledInstrumentValues(ReadOnlyModeledInstrumentValues instrumentValues,
            IDictionary<int, AppleProgramCategory> appleCategories,
            IDictionary<int, string> appleEnvironmentNames)
        {
            // These lists are indexed by position below; the preset index is used as the position
            // in the list built from PresetIndexes.
            var programNameParameters = _environmentsFeature.FeaturePresets.PresetIndexes.Select(index =>
                    new ParameterIdentifier(AppleEnvironmentParameterIdentifier, index))
                .ToList();

            var programCategoryParameters = _environmentsFeature.FeaturePresets.PresetIndexes.Select(index =>
                    new ParameterIdentifier(AppleCategoriesParameterIdentifier, index))
                .ToList();

            foreach (var presetIndex in appleCategories.Keys)
            {
                // Every preset gets a category, but only presets with a non-empty name get a name
                // in the next loop.
                instrumentValues[programCategoryParameters[presetIndex]] = (int) appleCategories[presetIndex];
            }

            foreach (var presetIndex in appleEnvironmentNames.Keys)
            {
                instrumentValues[programNameParameters[presetIndex]] = appleEnvironmentNames[presetIndex];
            }
        }

        /// <summary>
        /// Uses the same translation key prefix as GetEnvironmentName but never adds the "_Auto"
        /// label. Throws if the other side has no preset with this index.
        /// </summary>
        private string GetOtherSideTranslatedMemoryName(int presetIndex)
        {
            var indicatorEnvironmentName = _otherSideEnvironmentsFeature.FeaturePresets
                .First(a => a.PresetIndex == presetIndex).Environment.Position;
            return _environmentNameTranslatorFittingService?.GetEnvironmentName("Adjustment_Environment_" + (string)indicatorEnvironmentName) ?? (string)indicatorEnvironmentName;
        }
        #endregion
    }
}
