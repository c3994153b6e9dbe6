/*
 * Computes speech SPL targets for each input level using the DSL wrapper. In one locked wrapper
 * session it initializes the wrapper with patient, style, options, RECD and thresholds. It then
 * sets a compression threshold from the LTASS at level 50 and walks the input levels in dictionary
 * order. Levels at or below 80 get a target straight from the wrapper. Higher levels are
 * extrapolated from the last stored target, so they depend on an earlier entry.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using PRINOZO.Common.ComponentFramework;
using PRINOZO.Common.ComponentFramework.Data;
using PRINOZO.Common.Extensions.System;
using PRINOZO.TeldeLia.Definition.ProductStructures;
using PRINOZO.VirtualFitting.ComponentFramework.Data;
using PRINOZO.VirtualFitting.DataAccess;
using PRINOZO.VirtualFitting.Services.TargetGeneration;

namespace PRINOZO.VirtualFitting.Services.TargetGeneration.Implementation.NativeTargets
{
    public class NativeDslv5FittingFormula : INativeDslv5FittingFormula
    {
        private readonly IDslioManagedWrapperProvider _dslioManagedWrapperProvider;

        [NeedsDependency]
        private readonly IFittingFormulaOptions _fittingFormulaOptions;

        [NeedsDependency]
        private readonly IInputStimulusDataProvider _inputStimulusDataProvider;

        public NativeDslv5FittingFormula(IDslioManagedWrapperProvider dslioManagedWrapperProvider)
        {
            _dslioManagedWrapperProvider = dslioManagedWrapperProvider.ThrowIfNull(nameof(dslioManagedWrapperProvider));
        }

        public IReadOnlyDictionary<int, Spectrum> GetSpeechSplTarget(
            IReadOnlyDictionary<int, Spectrum> inputLevelAndStimuli,
            IPatientData patientData,
            IHearingAidConfiguration hearingAidConfiguration,
            Spectrum realEarToCouplerInsert,
            Spectrum airConductionThresholds,
            Spectrum boneConductionThresholds,
            Spectrum uncomfortableLevelThresholds)
        {
            var determineUclFromNal = new Dictionary<int, Spectrum>();

            // Every wrapper call sits inside this using block, so the locked wrapper is disposed
            // when the block ends, including when an exception leaves the loop.
            using (var dslioManagedWrapper = _dslioManagedWrapperProvider.LockDslioManagedWrapper())
            {
                dslioManagedWrapper.InitializeForTargetGeneration(
                    patientData,
                    hearingAidConfiguration.Style,
                    _fittingFormulaOptions,
                    realEarToCouplerInsert,
                    airConductionThresholds,
                    boneConductionThresholds,
                    uncomfortableLevelThresholds);

                var definition = TargetExtensions.DslFullSpectrumDefinition;
                // The LTASS at level 50 is resampled onto the DSL full-spectrum frequencies before
                // the wrapper receives it as the compression threshold.
                var ltassThirdOctave50 = _inputStimulusDataProvider.GetLtassThirdOctaveBandwidthAtLevel(50)
                    .AdaptWithInterpolation(definition);
                dslioManagedWrapper.SetCompressionThreshold(ltassThirdOctave50);

                dslioManagedWrapper.SetLtassToUserDefined(true);

                foreach (var level in inputLevelAndStimuli)
                {
                    var inputLevel = level.Key;
                    var ltass = level.Value;

                    if (inputLevel <= 80)
                    {
                        dslioManagedWrapper.SetSpeechInputLtass(ltass);

                        var rawResult = dslioManagedWrapper.CalculateTarget(inputLevel);
                        // Frequencies whose values IsValidLevel rejects are dropped, and the kept
                        // points are then interpolated back onto the raw result's full frequency
                        // list, so the stored target has a value at every frequency.
                        var frequencies = rawResult.Definition.Frequencies
                            .Where(frequency => dslioManagedWrapper.IsValidLevel(rawResult[frequency]))
                            .ToDictionary(frequency => frequency, frequency => rawResult[frequency]);

                        var rawResultWithDslRange = new Spectrum(frequencies.Values, new SpectrumDefinition(frequencies.Keys));

                        var finalResult = rawResultWithDslRange.AdaptWithInterpolation(new SpectrumDefinition(rawResult.Frequencies));
                        determineUclFromNal.Add(inputLevel, finalResult);
                    }
                    else
                    {
                        // Above 80, the stimulus is shifted down by the excess and the wrapper is
                        // run at 80. For input 90 the offset is 10, so every LTASS value drops by
                        // 10.
                        var ltassOffset = inputLevel - 80;

                        var adjustedLtass = new Spectrum(ltass.ValuesList.Select(v => v - ltassOffset), ltass.Definition);
                        dslioManagedWrapper.SetSpeechInputLtass(adjustedLtass);

                        // Get the point where the curve knees.
                        dslioManagedWrapper.CalculateTarget(80);
                        var compressionThreshold = dslioManagedWrapper.GetRawCompressionThresholds();

                        // Get the last target - that's the one to adjust.
                        var previousInput = determineUclFromNal.Last();
                        // The previous target is resampled onto the compression threshold
                        // frequencies, so the result for this level covers only those frequencies.
                        var previousTarget = previousInput.Value.AdaptWithInterpolation(new SpectrumDefinition(compressionThreshold.Frequencies));

                        var rawTargets = new Dictionary<int, double>(compressionThreshold.Count);
                        // The step is measured from the key of the entry Last returned, for
                        // example 10 for input 90 after 80. If no level at or below 80 came first,
                        // Last finds no entry and throws.
                        var inputDifference = inputLevel - previousInput.Key;

                        // Only do the calculation for the valid compression threshold points.
                        foreach (var frequency in compressionThreshold.Frequencies)
                        {
                            // Each target rises by the step divided by the wrapper's value at that
                            // frequency. A previous target of 100 with value 2 and step 10 gives
                            // 105.
                            rawTargets.Add(frequency, previousTarget[frequency] + (inputDifference / compressionThreshold[frequency]));
                        }

                        var rawSpectrum = new Spectrum(rawTargets.Values, new SpectrumDefinition(rawTargets.Keys));

                        determineUclFromNal.Add(inputLevel, rawSpectrum);
                    }
                }
            }

            return determineUclFromNal;
        }
    }
}
