/*
 * Converts a set of fitting spectra, keyed by input level, into the acoustic view, coupler mode,
 * level unit and input stimulus type the caller asks for. Speech input takes a four-stage path. It
 * first does an acoustic conversion that keeps each spectrum's own level unit, then the
 * stimulus-type conversion, then the maximum-level gain limit, and finally a second acoustic
 * conversion into the requested unit. Other stimulus types get one acoustic conversion followed by
 * the stimulus-type conversion, with no gain limit. When a calculation map is passed, stages
 * record their output per input level category: every stage on the speech path, and only the last
 * one otherwise.
 */
using JetBrains.Annotations;
using System;
using System.Collections.Generic;
using System.Linq;
using PRINOZO.Common.ComponentFramework;
using PRINOZO.Common.ComponentFramework.Data;
using PRINOZO.Common.Extensions.System;
using PRINOZO.VirtualFitting.ComponentFramework.Data;
using PRINOZO.VirtualFitting.Features.Environments;
using PRINOZO.VirtualFitting.Features.Framework;
using PRINOZO.VirtualFitting.Services.RealEarModeling.AcousticViewConversion;


namespace PRINOZO.VirtualFitting.Services.TargetGeneration.Implementation.FittingFormulaComponents {
    [UsedImplicitly]
    public class TargetViewConverter : ITargetViewConverter {
        /// <summary>
        /// Neither injected field is assigned in this class, and the method dereferences both
        /// without a null check, so they must be supplied before any conversion runs.
        /// </summary>
        [NeedsDependency]
        private readonly IAcousticViewConversionService _acousticViewConversionService = null;
        [NeedsDependency]
        private readonly IEnvironmentsFeature _environmentsFeature = null;

        [SubMembersNeedDependencies]
        private readonly IInputStimulusTypeViewConverter _inputStimulusTypeViewConverter;
        private readonly ILimitGainToMaximumLevelApplier _limitGainToMaximumLevelApplier;

        /// <summary>
        /// The two constructor collaborators are passed through ThrowIfNull before being stored.
        /// </summary>
        public TargetViewConverter(IInputStimulusTypeViewConverter inputStimulusTypeViewConverter, ILimitGainToMaximumLevelApplier limitGainToMaximumLevelApplier) {
            _inputStimulusTypeViewConverter = inputStimulusTypeViewConverter.ThrowIfNull(nameof(inputStimulusTypeViewConverter));
            _limitGainToMaximumLevelApplier = limitGainToMaximumLevelApplier.ThrowIfNull(nameof(limitGainToMaximumLevelApplier));
        }

        public IReadOnlyDictionary<int, FittingSpectrum> ConvertFittingSpectrumsToSpecifiedView(
            IReadOnlyDictionary<int, FittingSpectrum> inputResults,
            CouplerMode couplerMode,
            LevelUnit levelUnit,
            InputStimulusType inputStimulusType,
            Spectrum maximumLevel,
            int presetIndex,
            FittingFormulaName fittingFormulaName,
            IDictionary<InputLevelCategory, ISpectrumCalculation> targetCalculations, 
            EnvironmentName environmentOverride = null) {

            // Empty input is returned as-is, before the environment lookup, so presetIndex is not
            // touched when there is nothing to convert.
            if (!inputResults.Any()) {
                return inputResults;
            }
            // An explicit environment override wins; otherwise the preset at presetIndex supplies
            // the environment position, and an index with no preset fails here.
            var isNonAcoustic = environmentOverride?.IsNonAcousticEnvironment ?? _environmentsFeature.FeaturePresets[presetIndex].Environment.Position.IsNonAcousticEnvironment;
            if (inputStimulusType == InputStimulusType.Speech) {
                var lTASS60Results = inputResults.Select(keyValuePair=>{
                                                   // Each spectrum's own LevelUnit is passed here, not
                                                   // the requested levelUnit, so this stage changes
                                                   // only coupler mode and view; the switch to the
                                                   // requested unit waits for the final conversion.
                                                   return _acousticViewConversionService.ConvertToAcousticView(keyValuePair.Value, couplerMode, keyValuePair.Value.LevelUnit,
                                                                                                        fittingFormulaName, isNonAcoustic, null);
                                               })
                                               .ToDictionary(spectrum => spectrum.InputLevel);
                if(targetCalculations != null) {
                    foreach(var fittingSpectrum in lTASS60Results.Values) {
                        // targetCalculations must hold an entry for every InputLevelCategory that
                        // appears, or this indexer lookup fails.
                        targetCalculations[fittingSpectrum.InputLevelCategory].SetResult(fittingSpectrum.GetOutputSpectrum(), "Converted to final coupler mode");
                    }
                }

                var resultsInTargetInputStimulusType = _inputStimulusTypeViewConverter.ConvertToInputStimulusTypeView(lTASS60Results, inputStimulusType, presetIndex, fittingFormulaName);
                if(targetCalculations != null) {
                    foreach(var fittingSpectrum in resultsInTargetInputStimulusType.Values) {
                        targetCalculations[fittingSpectrum.InputLevelCategory].SetResult(fittingSpectrum.GetOutputSpectrum(), "Converted to input stimulus type view");
                    }
                }

                // The gain limit runs only on the speech path, after the stimulus-type conversion
                // and before the final unit conversion, so maximumLevel is compared against
                // spectra still in their original units.
                var gainLimitedResults = _limitGainToMaximumLevelApplier.ApplyGainLimit(resultsInTargetInputStimulusType, maximumLevel);
                if(targetCalculations != null) {
                    foreach(var fittingSpectrum in gainLimitedResults.Values) {
                        targetCalculations[fittingSpectrum.InputLevelCategory].SetResult(fittingSpectrum.GetOutputSpectrum(), "Gain limit applied");
                    }
                }

                var gainLimitedTargetTempFit = gainLimitedResults.Select(keyValuePair=>{
                    // This second conversion applies the caller's levelUnit to the gain-limited
                    // spectra and produces the returned result.
                    return _acousticViewConversionService.ConvertToAcousticView(keyValuePair.Value, couplerMode, levelUnit, fittingFormulaName, isNonAcoustic, null);
                })
                .ToDictionary(spectrum => spectrum.InputLevel);
                if(targetCalculations!=null) {
                    foreach(var fittingSpectrum in gainLimitedTargetTempFit.Values) {
                        targetCalculations[fittingSpectrum.InputLevelCategory].SetResult(fittingSpectrum.GetOutputSpectrum(), "Final target view converted");
                    }
                }

                return gainLimitedTargetTempFit;
            }
            else {
                // Non-speech input is converted straight into the requested level unit in one
                // step, is not gain limited, and only the stimulus-type result is recorded.
                var convertedResult = inputResults.Select(keyValuePair=>{
                                               return _acousticViewConversionService.ConvertToAcousticView(keyValuePair.Value, couplerMode, levelUnit, fittingFormulaName, isNonAcoustic, null);
                                           })
                                           .ToDictionary(spectrum => spectrum.InputLevel);
                var targetResultInRightStimulusType = _inputStimulusTypeViewConverter.ConvertToInputStimulusTypeView(convertedResult, inputStimulusType, presetIndex, fittingFormulaName);
                if(targetCalculations != null) {
                    foreach(var fittingSpectrum in targetResultInRightStimulusType.Values) {
                        targetCalculations[fittingSpectrum.InputLevelCategory].SetResult(fittingSpectrum.GetOutputSpectrum(), "Target view converted");
                    }
                }

                return targetResultInRightStimulusType;
            }
        }
    }
}
