/*
 * Reshapes soft, moderate and loud fitting targets so that their 2cc coupler gain keeps a set
 * distance from the gain of sound that enters through the vent. The public method first checks
 * whether the step applies, using the vent setting, the environment, the CROS setting, the
 * audiogram and an option flag. If it does not apply, the input is returned unchanged. Otherwise
 * each level's output spectrum is resampled, converted to 2cc gain and shaped around a crossover
 * frequency found against the vent-in gain. The shaped gains are then limited by a
 * compression-ratio rule, resampled back to the input's output grid and written to the result and
 * to any supplied target calculations.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using PRINOZO.Common.ComponentFramework;
using PRINOZO.Common.EAModel;
using PRINOZO.Common.ComponentFramework.Data;
using PRINOZO.Common.Definition.FirmwareStructures;
using PRINOZO.Common.Extensions.System;
using PRINOZO.Common.Logging;
using PRINOZO.TeldeLia.Definition.ProductStructures;
using PRINOZO.VirtualFitting.ComponentFramework.Data;
using PRINOZO.VirtualFitting.Features;
using PRINOZO.VirtualFitting.Features.AcousticOptions;
using PRINOZO.VirtualFitting.Features.Environments;
using PRINOZO.VirtualFitting.Features.Framework;
using PRINOZO.VirtualFitting.Features.PatientInfo;
using PRINOZO.VirtualFitting.Services.RealEarModeling.AcousticViewConversion;
using PRINOZO.VirtualFitting.Services.TargetGeneration;
using Enumerable = System.Linq.Enumerable;

namespace PRINOZO.VirtualFitting.Services.TargetGeneration.Implementation.FittingFormulaComponents
{
    /// <summary>
    /// Works on three targets at once, and the shaping steps use one target's levels to bound
    /// another's, so each step depends on the ones before it.
    /// </summary>
    public class FourSegmentTargetVentInteractionMinimizer : ITargetVentInteractionMinimizer
    {
        /// <summary>
        /// These dependency fields are marked with NeedsDependency and are not set by the
        /// constructor. The methods below use them without null checks.
        /// </summary>
        [NeedsDependency]
        private readonly IAcousticViewConversionService _acousticViewConversionService;
        [NeedsDependency]
        private readonly IAcousticOptionsFeature _acousticOptionsFeature;
        [NeedsDependency]
        private readonly IEnvironmentsFeature _environmentsFeature;
        [NeedsDependency]
        private readonly IPatientInformationFeature _patientInformationFeature;
        [NeedsDependency]
        private readonly IModelSpectrumProvider _modelSpectrumProvider;

        private readonly IHearingAidConfiguration _hearingAidConfiguration;
        private readonly ICategorizedLogger _categorizedLogger;
        private readonly TargetGenerationOptions _targetGenerationOptions;

        /// <summary>
        /// Throws for any null argument. The logger is bound to this instance's category so the
        /// many Debug traces below can be filtered together.
        /// </summary>
        public FourSegmentTargetVentInteractionMinimizer(IHearingAidConfiguration hearingAidConfiguration, Logger logger, TargetGenerationOptions targetGenerationOptions)
        {
            _hearingAidConfiguration = hearingAidConfiguration.ThrowIfNull(nameof(hearingAidConfiguration));
            _categorizedLogger = logger.ThrowIfNull(nameof(logger)).BindCategory(this);
            _targetGenerationOptions = targetGenerationOptions.ThrowIfNull(nameof(targetGenerationOptions));
        }

        /// <summary>
        /// Takes the first soft, moderate and loud entries of input and returns a new dictionary
        /// keyed by those entries' input levels. Any other entries are dropped. The shaping works
        /// on level arrays indexed like the model's input spectrum definition. Comparisons use the
        /// vent-in 2cc gain plus 10 dB as the upper bound of the interaction zone and minus 10 dB
        /// as the lower bound.
        /// </summary>
        public IReadOnlyDictionary<int, FittingSpectrum> CreatesTargetThatMinimizesVentInteraction(IReadOnlyDictionary<int, FittingSpectrum> input, int presetIndex, FittingFormulaName fittingFormulaName,
            PRINOZO.Common.ComponentFramework.Data.Side side, CouplerMode couplerMode, IDictionary<InputLevelCategory, ISpectrumCalculation> targetCalculations, EnvironmentName environmentOverride = null)
        {
            // When the step does not apply, the same dictionary instance comes back and
            // targetCalculations are left untouched.
            if (!IsMinimizeVentInteractionToTargetsApplicable(presetIndex, fittingFormulaName, side, _targetGenerationOptions, environmentOverride))
            {
                return input;
            }

            var result = new Dictionary<int, FittingSpectrum>();
            // First throws if no entry has the requested category, so input must hold all three
            // categories.
            FittingSpectrum inputSoft = input.First(x => FittingSpectrum.GetInputLevelCategory(x.Key) == InputLevelCategory.Soft).Value;
            FittingSpectrum inputModerate = input.First(x => FittingSpectrum.GetInputLevelCategory(x.Key) == InputLevelCategory.Moderate).Value;
            FittingSpectrum inputLoud = input.First(x => FittingSpectrum.GetInputLevelCategory(x.Key) == InputLevelCategory.Loud).Value;

            // Every level array below is expressed on this one definition, which is what lets the
            // same index i compare soft, moderate, loud and vent-in values.
            SpectrumDefinition definition = _modelSpectrumProvider.GetInputSpectrumDefinition();
            Spectrum softInOutputGain = inputSoft.GetOutputSpectrum().AdaptWithInterpolation(definition);
            Spectrum moderateInOutputGain = inputModerate.GetOutputSpectrum().AdaptWithInterpolation(definition);
            Spectrum loudInOutputGain = inputLoud.GetOutputSpectrum().AdaptWithInterpolation(definition);
            // The virtual spectra keep their original input data but carry the resampled output,
            // which is what the 2cc conversion receives.
            FittingSpectrum inputSoftVirtual = new FittingSpectrum(inputSoft, softInOutputGain);
            FittingSpectrum inputModerateVirtual = new FittingSpectrum(inputModerate, moderateInOutputGain);
            FittingSpectrum inputLoudVirtual = new FittingSpectrum(inputLoud, loudInOutputGain);

            // An environment override, when given, decides this. Otherwise the environment
            // position of the preset at presetIndex decides it.
            bool isNonAcousticEnvironment = environmentOverride?.IsNonAcousticEnvironment ?? IsNonAcousticEnvironment(presetIndex);

            // With null targetCalculations these are null and are passed on to the conversion as
            // is. With a non-null dictionary, a missing category key makes the indexer throw.
            var spectrumCalculationSoft = targetCalculations?[inputSoftVirtual.InputLevelCategory];
            var spectrumCalculationModerate = targetCalculations?[inputModerateVirtual.InputLevelCategory];
            var spectrumCalculationLoud = targetCalculations?[inputLoudVirtual.InputLevelCategory];

            FittingSpectrum convertSoftGain = _acousticViewConversionService.ConvertToTwoCCGain(inputSoftVirtual, fittingFormulaName, isNonAcousticEnvironment, spectrumCalculationSoft);
            FittingSpectrum convertModerateGain = _acousticViewConversionService.ConvertToTwoCCGain(inputModerateVirtual, fittingFormulaName, isNonAcousticEnvironment, spectrumCalculationModerate);
            FittingSpectrum convertLoudGain = _acousticViewConversionService.ConvertToTwoCCGain(inputLoudVirtual, fittingFormulaName, isNonAcousticEnvironment, spectrumCalculationLoud);

            // From here on, the soft, moderate and loud gain spectra hold 2cc gain rather than the
            // resampled modeler output.
            softInOutputGain = convertSoftGain.GetOutputSpectrum();
            moderateInOutputGain = convertModerateGain.GetOutputSpectrum();
            loudInOutputGain = convertLoudGain.GetOutputSpectrum();

            _categorizedLogger.Debug("soft input in 2cc gain", softInOutputGain);
            _categorizedLogger.Debug("moderate input in 2cc gain", moderateInOutputGain);
            _categorizedLogger.Debug("loud input in 2cc gain", loudInOutputGain);

            IReadOnlyList<double> softLevels = softInOutputGain.ValuesList;
            IReadOnlyList<double> moderateLevels = moderateInOutputGain.ValuesList;
            IReadOnlyList<double> loudLevels = loudInOutputGain.ValuesList;

            // The vent-in reference is built only from the soft input level and spectrum, and the
            // same reference is used for all three levels.
            Spectrum ventInIn2CCGain = GetVentInIn2CCGain(inputSoft.InputLevel, inputSoft.InputSpectrum, fittingFormulaName, spectrumCalculationSoft, definition)
                .AdaptWithInterpolation(definition);
            var ventInIn2CCGainLevels = ventInIn2CCGain.ValuesList;

            _categorizedLogger.Debug("MVI: vent in for 2cc gain levels", ventInIn2CCGain);

            var frequencies = definition.Frequencies.ToArray();
            // The crossover search is limited to frequencies up to 2000 Hz. It uses the same index
            // into this array, moderateLevels and the vent-in levels.
            var frequenciesForConversion = frequencies.Where(k => k <= 2000).ToArray();

            var isCrossOverPresent = true;
            var initialFrequencyCrossOverIndex = -1;
            // Scanning downward from the highest frequency at or below 2000 Hz, the first bin
            // where moderate gain is under vent-in plus 10 dB becomes the crossover. For example,
            // vent-in 8 dB and moderate 15 dB at 2000 Hz stops the scan at 2000 Hz, because 15 is
            // less than 18.
            for (int i = frequenciesForConversion.Length - 1; i >= 0; i--)
            {
                // Essentially a Coupler Gain + 10 dB in this region causes significant feedback problems on user perceived KEMAR
                // Thus the algorithm searches for frequency in the upper region (in this set of of frequencies 2000 Hz is the first boundary)
                // where a Moderate target passes above the Coupler Gain criteria (which is vent loss + 10 dB) and then sets the INITIAL frequency cross
                // over index there
                // Zone 3 begins with this index
                if (moderateLevels[i] < ventInIn2CCGainLevels[i] + 10d)
                {
                    initialFrequencyCrossOverIndex = i;
                    _categorizedLogger.Debug("MVI: initial crossover frequency", frequenciesForConversion[initialFrequencyCrossOverIndex]);
                    break;
                }
            }

            // Collects the moderate values in the searched range that lie below the bare vent-in
            // gain, not vent-in plus 10. Only whether any exist is used.
            var isModerateZoneOneTargetBelowCouplerGain = moderateLevels.Take(frequenciesForConversion.Length).Where((v, i) => v < ventInIn2CCGainLevels[i]).ToArray();

            // Zone 3 criteria is met at the last frequency and part of the Moderate target lies below the vent gain
            if (moderateLevels[frequenciesForConversion.Length - 1] < ventInIn2CCGainLevels[frequenciesForConversion.Length - 1] + 10d &&
                isModerateZoneOneTargetBelowCouplerGain.Any())
            {
                // Thus broaden the crossover to include an previous frequency boundary at 2000 Hz to search for the crossover
                initialFrequencyCrossOverIndex = Array.FindIndex(frequencies, f => f == 2000);
                _categorizedLogger.Debug("MVI: Moderate target final crossover frequency", frequenciesForConversion[initialFrequencyCrossOverIndex]);
            }
            else if (initialFrequencyCrossOverIndex == -1 || !isModerateZoneOneTargetBelowCouplerGain.Any())
            {
                // Zone 3 criteria has not been met on the second pass through the frequencies either
                // In this case the crossover is not present and there will be no attempt to split the "four-segment" gain signal
                // through the frequencies
                isCrossOverPresent = false;
                var ventInWithInteractionZoneWidthLevels = ventInIn2CCGainLevels.Select((v, i) => v + 10d).ToArray();
                softLevels = softLevels.Select((v, i) => Math.Max(v, ventInWithInteractionZoneWidthLevels[i])).ToArray();
                moderateLevels = moderateLevels.Select((v, i) => Math.Max(v, ventInWithInteractionZoneWidthLevels[i])).ToArray();
                loudLevels = loudLevels.Select((v, i) => Math.Max(v, ventInWithInteractionZoneWidthLevels[i])).ToArray();
            }

            // Runs only when a crossover was found and part of the moderate target lies under the
            // vent-in gain.
            if (isModerateZoneOneTargetBelowCouplerGain.Any() && isCrossOverPresent)
            {
                // Create the modeled frequency normalized to the CROSS OVER frequency
                var interactionZonePlusFrequency = frequencies[initialFrequencyCrossOverIndex];
                var moderateGainSpectrumFrequencies = moderateInOutputGain.Definition.Frequencies.ToArray();

                // determine the modified G spectrum
                if (interactionZonePlusFrequency > 2000)
                {
                    var beginSpecialProcessingZone = Array.FindIndex(frequencies, f => f < 2000);
                    var levels = moderateLevels.Take(beginSpecialProcessingZone).ToList();
                    interactionZonePlusFrequency = 2000;
                    for (int i = beginSpecialProcessingZone; i < frequencies.Length; i++)
                    {
                        levels.Add(Math.Max(moderateLevels[i], ventInIn2CCGainLevels[i] + 10));
                    }
                    moderateLevels = levels.ToArray();
                }

                var interactionFreq = Convert.ToDouble(interactionZonePlusFrequency, CultureInfo.InvariantCulture);

                // Zone 3 begin crossover Moderate Target = Venting Loss + 10 dB
                var interactionZonePlusOffsetIndex = Array.FindIndex(frequencies, x => x >= interactionZonePlusFrequency);
                var interactionValue = Math.Max(moderateLevels[interactionZonePlusOffsetIndex], ventInIn2CCGainLevels[interactionZonePlusOffsetIndex] + 10d);

                // Builds a line of about 20 dB per octave through the anchor, since 66.67 ×
                // log10(2) ≈ 20.07. With a 2000 Hz crossover and an anchor of 25 dB, the line is
                // 25 dB at 2000 Hz, about 4.9 dB at 1000 Hz and about −15.1 dB at 500 Hz.
                var modg = moderateGainSpectrumFrequencies.Select(k => 66.66666666666667d * Math.Log10(k / interactionFreq) + interactionValue).ToArray();
                // In bins up to and including the crossover, the moderate gain is replaced by that
                // line. Bins above the crossover keep the moderate gain.
                interactionZonePlusOffsetIndex = Array.FindIndex(frequencies, x => x > interactionZonePlusFrequency);
                var levelsModG = modg.Take(interactionZonePlusOffsetIndex).ToList();
                levelsModG.AddRange(moderateLevels.Skip(interactionZonePlusOffsetIndex));
                moderateLevels = levelsModG.ToArray();

                _categorizedLogger.Debug("Coupler gain mod g applied", new object[] { moderateLevels });

                // find the proper offset from the Moderate - G equal crossover to the end G line by looking for the frequency one octave higher than the frequency crossover
                var interactionZonePlusDistance = -1;
                // Finds the highest bin below crossover plus 1000 Hz, then turns it into a count
                // of bins above the initial crossover index. With a 2000 Hz crossover, this is the
                // last bin under 3000 Hz. The loud crossover searches below use this count as
                // their width.
                for (var i = frequencies.Length - 1; i >= 0; i--)
                {
                    if (frequencies[i] < (interactionZonePlusFrequency + 1000))
                    {
                        interactionZonePlusDistance = i;
                        break;
                    }
                }
                interactionZonePlusDistance -= initialFrequencyCrossOverIndex;

                // set the modg offset back down to waterfall region if it comes back up into the mid-began-frequency boundary by looking a full octave before the begin frequency
                // Note that this is NOT the same as the Zone 2 Vent and Interaction Region
                var interactionZoneMinusFrequency = interactionZonePlusFrequency;
                // Searching downward among bins below the crossover, the first bin where the
                // shaped moderate gain is at least 10 dB under vent-in sets the lower edge. If no
                // bin qualifies, the edge stays at the crossover frequency.
                var interactionFrequenciesLessThanCrossover = moderateGainSpectrumFrequencies.Where(k => k < interactionZonePlusFrequency).ToArray();
                for (var i = interactionFrequenciesLessThanCrossover.Length - 1; i >= 0; i--)
                {
                    if (ventInIn2CCGainLevels[i] - 10 >= moderateLevels[i])
                    {
                        interactionZoneMinusFrequency = interactionFrequenciesLessThanCrossover[i];
                        break;
                    }
                }

                // In bins up to and including the lower edge, moderate gain is raised to at least
                // vent-in minus 10 dB. Higher bins keep the line and the original moderate values.
                interactionZonePlusOffsetIndex = Array.FindIndex(frequencies, x => x > interactionZoneMinusFrequency);
                var levelsMax = moderateLevels.Select((x, i) => Math.Max(x, ventInIn2CCGainLevels[i] - 10)).Take(interactionZonePlusOffsetIndex).ToList();
                levelsMax.AddRange(moderateLevels.Skip(interactionZonePlusOffsetIndex));
                moderateLevels = levelsMax.ToArray();

                _categorizedLogger.Debug("Coupler gain direct path minus 10dB", new object[] { moderateLevels });

                // make sure the Soft G line range is capped at the same range as the modg spectrum
                softLevels = softLevels.Select((x, i) => Math.Min(x, modg[i])).ToArray();

                _categorizedLogger.Debug("Coupler gain clip to mod g", new object[] { softLevels });

                // propagate the Soft G spectrum levels up from the begin crossover frequency to the rest of the spectrum
                interactionZonePlusOffsetIndex = Array.FindIndex(frequencies, x => x > interactionZonePlusFrequency);
                var levelZone1 = moderateLevels.Take(interactionZonePlusOffsetIndex).ToList();
                levelZone1.AddRange(softLevels.Skip(interactionZonePlusOffsetIndex));
                softLevels = levelZone1.ToArray();

                _categorizedLogger.Debug("Coupler gain equal to moderate below frequency crossover zone", new object[] { softLevels });

                // Keeps an unshaped copy of the loud gain, which restores the loud values at and
                // above the final loud crossover later on.
                var loudLevelsIndex1 = loudLevels.Select((x, i) => x).ToArray();
                var loudLevelsIndex2 = -1;

                // find a crossover frequency in Zone 3 below the frequency crossover to begin propagating the loudLevels spectrum up from the frequency crossover
                for (var i = initialFrequencyCrossOverIndex; i <= initialFrequencyCrossOverIndex + interactionZonePlusDistance; i++)
                {
                    if (loudLevels[i] > ventInIn2CCGainLevels[i] + 10)
                    {
                        loudLevelsIndex2 = i;
                        _categorizedLogger.Debug("Loud target initial crossover frequency", moderateGainSpectrumFrequencies[loudLevelsIndex2]);
                        break;
                    }
                }

                // Defaults to the lowest frequency. This value is replaced in every branch below
                // that sets the loud crossover.
                var loudFinalCrossoverFreq = moderateGainSpectrumFrequencies.First();
                if (loudLevelsIndex2 != -1) // if there is a "four-segment" crossover frequency in Zone 3 the Loud spectrum will desired crossover frequency to find the
                {
                    loudFinalCrossoverFreq = moderateGainSpectrumFrequencies[loudLevelsIndex2];

                    // Here interactionZonePlusOffsetIndex points just past the crossover, so loud
                    // takes the moderate values at and below it. The loud crossover moves back to
                    // the initial crossover bin.
                    if (interactionZonePlusFrequency == 2000)
                    {
                        var levelSpectrum = moderateLevels.Take(interactionZonePlusOffsetIndex).ToList();
                        levelSpectrum.AddRange(loudLevels.Skip(interactionZonePlusOffsetIndex));
                        loudLevelsIndex2 = initialFrequencyCrossOverIndex;
                        loudFinalCrossoverFreq = moderateGainSpectrumFrequencies[loudLevelsIndex2];
                        loudLevels = levelSpectrum.ToArray();
                    }
                    else
                    {
                        // Builds a sparse spectrum from moderate values at frequencies up to the
                        // lower edge, plus loud values at frequencies above the loud crossover. It
                        // then interpolates the gap between them back onto the full definition.
                        var freq = loudFinalCrossoverFreq;
                        var t = frequencies.TakeWhile(k => k <= interactionZoneMinusFrequency).ToList();
                        var levelSpectrum = moderateLevels.Take(t.Count).ToList();
                        t.AddRange(frequencies.Where(k => k > freq));
                        var f = Array.FindIndex(frequencies, k => k > freq);
                        levelSpectrum.AddRange(loudLevels.Skip(f));
                        
                        loudInOutputGain = new Spectrum(levelSpectrum, new SpectrumDefinition(t)).AdaptWithInterpolation(definition);
                        loudLevels = loudInOutputGain.ValuesList;
                    }
                }
                else // otherwise the loud spectrum will become bounded by the "equal" to moderate "four-segment" amount
                {
                    // If no bin in the window clears vent-in plus 10 dB, loud takes a copy of the
                    // shaped moderate gain.
                    loudLevels = moderateLevels.Select(x => x).ToArray();
                    loudLevelsIndex2 = initialFrequencyCrossOverIndex;
                    loudFinalCrossoverFreq = moderateGainSpectrumFrequencies[loudLevelsIndex2];
                }

                // For crossovers other than 2000 Hz, the search repeats on the updated loud gain
                // with an exclusive upper bound. The Max keeps the result at or above the initial
                // crossover index.
                if (interactionZonePlusFrequency != 2000)
                {
                    for (var i = initialFrequencyCrossOverIndex; i < initialFrequencyCrossOverIndex + interactionZonePlusDistance; i++)
                    {
                        if (loudLevels[i] > ventInIn2CCGainLevels[i] + 10)
                        {
                            loudLevelsIndex2 = i;

                            // keep the loud crossover at or above the initial frequency crossover index
                            loudLevelsIndex2 = Math.Max(loudLevelsIndex2, initialFrequencyCrossOverIndex);
                            loudFinalCrossoverFreq = moderateGainSpectrumFrequencies[loudLevelsIndex2];
                            break;
                        }
                    }
                }

                _categorizedLogger.Debug("Loud final crossover frequency", loudFinalCrossoverFreq);

                // create the Zone 3 loud level Spectrum
                var loudLevelZone3 = Array.FindIndex(frequencies, f => f >= loudFinalCrossoverFreq);
                var loudLevelSpectrum = loudLevels.Take(loudLevelZone3).ToList();
                loudLevelSpectrum.AddRange(loudLevelsIndex1.Skip(loudLevelZone3));
                loudLevels = loudLevelSpectrum.ToArray();

                // ensure that the Soft and Moderate G lines are bound by at least venting loss plus 10 dB
                var softLevelZone3 = Array.FindIndex(frequencies, k => k > interactionZonePlusFrequency);
                var softLevelSpectrum = softLevels.Take(softLevelZone3).ToList();
                var moderateLevelSpectrum = moderateLevels.Take(softLevelZone3).ToList();

                for (var i = softLevelZone3; i < frequencies.Length; i++)
                {
                    softLevelSpectrum.Add(Math.Max(softLevels[i], ventInIn2CCGainLevels[i] + 10));
                    moderateLevelSpectrum.Add(Math.Max(moderateLevels[i], ventInIn2CCGainLevels[i] + 10));
                }

                softLevels = softLevelSpectrum.ToArray();
                moderateLevels = moderateLevelSpectrum.ToArray();

                // ensure that the Loud G line is bound by at least venting loss plus 10 dB
                loudLevelZone3 = Array.FindIndex(frequencies, k => k >= loudFinalCrossoverFreq);
                var loudLevelSpectrum2 = loudLevels.Take(loudLevelZone3).ToList();
                for (var i = loudLevelZone3; i < frequencies.Length; i++)
                {
                    loudLevelSpectrum2.Add(Math.Max(loudLevels[i], ventInIn2CCGainLevels[i] + 10));
                }

                loudLevels = loudLevelSpectrum2.ToArray();

                _categorizedLogger.Debug("Coupler gain no less that direct path minus 10dB", new object[] { loudLevels });

                // ensure that the moderateLevels spectrum is no lower than the loudLevels
                moderateLevels = moderateLevels.Select((x, i) => Math.Max(x, loudLevels[i])).ToArray();

                // ensure that the softLevels spectrum is no lower than the moderateLevels spectrum
                softLevels = softLevels.Select((x, i) => Math.Max(x, moderateLevels[i])).ToArray();

                _categorizedLogger.Debug("Coupler gain remove expansion: soft", new object[] { softLevels });
                _categorizedLogger.Debug("Coupler gain remove expansion: moderate", new object[] { moderateLevels });

                // create spectrums for softInOutputGain, moderateInOutputGain and loudInOutputGain and apply compressionRatioShaping
                softInOutputGain = new Spectrum(softLevels, definition);
                moderateInOutputGain = new Spectrum(moderateLevels, definition);
                loudInOutputGain = new Spectrum(loudLevels, definition);

                // Drops the bins strictly between 500 and 1100 Hz and interpolates them back with
                // the CompressionRatioShaping algorithm. The result keeps the surrounding values
                // and refills that band.
                var spectrumDefinitionForApplyingCompressionRatioShaping = new SpectrumDefinition(frequencies.Where(k => k <= 500 || k >= 1100));
                softInOutputGain = softInOutputGain.AdaptWithInterpolation(spectrumDefinitionForApplyingCompressionRatioShaping)
                    .AdaptWithInterpolation(definition, InterpolationAlgorithm.CompressionRatioShaping);
                moderateInOutputGain = moderateInOutputGain.AdaptWithInterpolation(spectrumDefinitionForApplyingCompressionRatioShaping)
                    .AdaptWithInterpolation(definition, InterpolationAlgorithm.CompressionRatioShaping);
                loudInOutputGain = loudInOutputGain.AdaptWithInterpolation(spectrumDefinitionForApplyingCompressionRatioShaping)
                    .AdaptWithInterpolation(definition, InterpolationAlgorithm.CompressionRatioShaping);

                // softInOutputGain, moderateInOutputGain and loudInOutputGain should be set to the return value of compressionRatioShaping levels
                softLevels = softInOutputGain.Levels;
                moderateLevels = moderateInOutputGain.Levels;
                loudLevels = loudInOutputGain.Levels;
            }

            // Both the crossover path and the no-crossover path reach this step, so the
            // compression-ratio limit always applies when the method runs past the applicability
            // check.
            var moderateInputLevels = inputModerate.InputSpectrum.AdaptWithInterpolation(definition).Levels;
            var loudInputLevels = inputLoud.InputSpectrum.AdaptWithInterpolation(definition).Levels;
            var maxGainDifference = GetMaxGainDifferenceBetweenLevelsRespectingCompressionRatio(loudInputLevels, moderateInputLevels);

            // Set the Loud Gain to the Moderate Gain - Max Cumulative Gain Difference according to compresson ratio if the difference is greater than the difference calculated by compression ratio
            loudInOutputGain = new Spectrum(loudLevels
                .Select((level, index) => Math.Max(level, moderateLevels[index] - maxGainDifference[index]))
                .ToList(), definition);

            softInOutputGain = new Spectrum(softLevels, definition);
            moderateInOutputGain = new Spectrum(moderateLevels, definition);

            // apply the gain spectrums into modelers input levels (i.e. the return target of the conversion)
            var outputDefinition = inputSoft.GetOutputSpectrum().Definition;
            softInOutputGain = softInOutputGain.AdaptWithInterpolation(outputDefinition);
            moderateInOutputGain = moderateInOutputGain.AdaptWithInterpolation(outputDefinition);
            loudInOutputGain = loudInOutputGain.AdaptWithInterpolation(outputDefinition);
            
            // create fitting spectra for soft, moderate and loud
            FittingSpectrum softResult = new FittingSpectrum(convertSoftGain, softInOutputGain);
            FittingSpectrum moderateResult = new FittingSpectrum(convertModerateGain, moderateInOutputGain);
            FittingSpectrum loudResult = new FittingSpectrum(convertLoudGain, loudInOutputGain);

            result.Add(inputSoft.InputLevel, softResult);
            result.Add(inputModerate.InputLevel, moderateResult);
            result.Add(inputLoud.InputLevel, loudResult);
            _categorizedLogger.Debug("MVI final targets Soft:", softInOutputGain);
            _categorizedLogger.Debug("MVI final targets Moderate:", moderateInOutputGain);
            _categorizedLogger.Debug("MVI final targets Loud:", loudInOutputGain);

            // The non-null dictionary here is what made the three calculations non-null above.
            // Each calculation records the final gain that was resampled to the output grid.
            if (targetCalculations != null)
            {
                string note = "Vent interaction minimized";

                // sets the Note for the TargetCalculation
                spectrumCalculationSoft.SetResult(softInOutputGain, note);
                spectrumCalculationModerate.SetResult(moderateInOutputGain, note);
                spectrumCalculationLoud.SetResult(loudInOutputGain, note);
            }

            return result;
        }

        /// <summary>
        /// Returns, for each bin, two thirds of the higher minus the lower spectrum; 80 and 65 dB
        /// give 10 dB. The result has as many bins as higherSpectrumDb.
        /// </summary>
        private static IReadOnlyList<double> GetMaxGainDifferenceBetweenLevelsRespectingCompressionRatio(IReadOnlyList<double> higherSpectrumDb, IReadOnlyList<double> lowerSpectrumDb)
        {
            const double compressionRatioFactor = 0.6666666666666667d;
            var differenceDb = new List<double>(higherSpectrumDb.Count);
            for (var i = 0; i < higherSpectrumDb.Count; i++)
            {
                differenceDb.Add(compressionRatioFactor * (higherSpectrumDb[i] - lowerSpectrumDb[i]));
            }

            return differenceDb;
        }
        
        /// <summary>
        /// Wraps the vent-in response on the given definition as a full-band passthrough spectrum
        /// in dB SPL, with the input stimulus off and the given input level and spectrum. It then
        /// converts this to 2cc gain, always passing true for the non-acoustic flag.
        /// </summary>
        private Spectrum GetVentInIn2CCGain(int inputLevel, Spectrum inputSpectrum, FittingFormulaName fittingFormulaName, ISpectrumCalculation spectrumCalculation,
            SpectrumDefinition outputDefinition)
        {
            var ventInPassthrough = new FittingSpectrum(
                _acousticViewConversionService.GetVentIn(outputDefinition),
                Bandwidth.Full,
                inputSpectrum,
                inputLevel,
                CouplerMode.Passthrough,
                InputStimulusType.Off,
                LevelUnit.DbSpl);

            return _acousticViewConversionService.ConvertToTwoCCGain(ventInPassthrough, fittingFormulaName, true, spectrumCalculation).GetOutputSpectrum();
        }

        /// <summary>
        /// Applies only if all five conditions hold: the vent is not occluded, the environment is
        /// acoustic, the device is not part of a CROS system, the audiogram qualifies and the
        /// option does not force a skip. All flags are logged together for tracing.
        /// </summary>
        private bool IsMinimizeVentInteractionToTargetsApplicable(int presetIndex, FittingFormulaName fittingFormulaName, PRINOZO.Common.ComponentFramework.Data.Side side,
            TargetGenerationOptions targetGenerationOptions, EnvironmentName environmentOverride = null)
        {
            bool isNonAcousticEnvironment = environmentOverride?.IsNonAcousticEnvironment ?? IsNonAcousticEnvironment(presetIndex);

            // A missing ModelingVent counts as occluded, so it also prevents the step.
            bool isOccludedVent = _acousticOptionsFeature.ModelingVent == null ||
                (_acousticOptionsFeature.ModelingVent.Enabled && _acousticOptionsFeature.ModelingVent.Position == ModelingVent.Occluded);

            bool isCros = _hearingAidConfiguration.CrosDeviceType.IsPartOfCrosSystem();

            bool isValidAudiogramThreshold = IsAudiogramThresholdValidForMinimizeVentInteraction(fittingFormulaName, side);

            bool isForcedSkip = targetGenerationOptions.SkipApplicationOfMinimizeVentInteractionAlgorithmToTargets;

            var result = !isOccludedVent && !isNonAcousticEnvironment && !isCros && isValidAudiogramThreshold && !isForcedSkip;

            _categorizedLogger.Debug($"MVI applicable: {result}, Occluded Vent: {isOccludedVent}, NonAcoustic: {isNonAcousticEnvironment}, CROS device: {isCros}, " +
                $"Audiogram is Valid: {isValidAudiogramThreshold}, Forced Skip: {isForcedSkip}");

            return result;
        }

        private bool IsNonAcousticEnvironment(int presetIndex)
        {
            // Reads the environment of the feature preset at presetIndex, so presetIndex must be a
            // valid index into FeaturePresets.
            return _environmentsFeature.FeaturePresets[presetIndex].Environment.Position.IsNonAcousticEnvironment;
        }

        /// <summary>
        /// For Estat and Genesis, at least one conduction threshold at 500, 1000, 2000 or 4000 Hz
        /// must exceed 20 dB. If all four are 20 or lower, the step does not apply. Every other
        /// formula qualifies without checking thresholds.
        /// </summary>
        private bool IsAudiogramThresholdValidForMinimizeVentInteraction(FittingFormulaName fittingFormulaName, PRINOZO.Common.ComponentFramework.Data.Side side)
        {
            if (fittingFormulaName == FittingFormulaName.Estat || fittingFormulaName == FittingFormulaName.Genesis)
            {
                var thresholds = _patientInformationFeature.GetConductionThresholdsPreferringAverage(side);
                return thresholds[500] > 20 || thresholds[1000] > 20 || thresholds[2000] > 20 || thresholds[4000] > 20;
            }

            return true;
        }
    }
}
