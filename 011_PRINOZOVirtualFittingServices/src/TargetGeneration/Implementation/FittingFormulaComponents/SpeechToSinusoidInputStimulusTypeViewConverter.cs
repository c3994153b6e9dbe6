/*
 * Turns per-input-level fitting results measured with speech into the results a sinusoid stimulus
 * would give, and passes speech results through unchanged. For other stimulus types, every entry
 * is first converted to an acoustic dB SPL view. Per-band compression ratios are then taken from
 * the soft and loud entries. Each level's output is shifted by its input's distance from the
 * long-term speech spectrum, scaled by those ratios. The result is converted back to the level
 * unit of the incoming data. The four dependency fields are injected, and the logger is supplied
 * through the constructor.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using PRINOZO.Common.ComponentFramework;
using PRINOZO.Common.ComponentFramework.Data;
using PRINOZO.Common.Extensions.System;
using PRINOZO.Common.Logging;
using PRINOZO.VirtualFitting.ComponentFramework.Data;
using PRINOZO.VirtualFitting.DataAccess;
using PRINOZO.VirtualFitting.Features.Environments;
using PRINOZO.VirtualFitting.Services.RealEarModeling.AcousticViewConversion;
using PRINOZO.VirtualFitting.Services.RealEarModeling.InputStimulusProvider;
using LevelUnit = PRINOZO.VirtualFitting.ComponentFramework.Data.LevelUnit;

namespace PRINOZO.VirtualFitting.Services.TargetGeneration.Implementation.FittingFormulaComponents
{
    public class SpeechToSinusoidInputStimulusTypeViewConverter : IInputStimulusTypeViewConverter
    {
        [NeedsDependency]
        private readonly IInputStimulusDataProvider _inputStimulusDataProvider;
        [NeedsDependency]
        private readonly IInputStimulusProviderService _inputStimulusProviderService;
        [NeedsDependency]
        private readonly IAcousticViewConversionService _acousticViewConversionService;
        [NeedsDependency]
        private readonly IEnvironmentsFeature _environmentsFeature;
        private readonly ICategorizedLogger _categorizedLogger;

        /// <summary>
        /// The logger passes through ThrowIfNull before a category bound to this instance is kept
        /// for debug output.
        /// </summary>
        public SpeechToSinusoidInputStimulusTypeViewConverter([JetBrains.Annotations.NotNull] Logger logger)
        {
            _categorizedLogger = logger.ThrowIfNull(nameof(logger)).BindCategory(this);
        }

        /// <summary>
        /// Input entries are keyed by input level. For a non-speech type the input must hold soft
        /// and loud entries. Empty input is returned as is for speech, but makes First throw
        /// InvalidOperationException otherwise.
        /// </summary>
        public IReadOnlyDictionary<int, FittingSpectrum> ConvertToInputStimulusTypeView(
            IReadOnlyDictionary<int, FittingSpectrum> inputResults,
            InputStimulusType inputStimulusType,
            int presetIndex,
            FittingFormulaName fittingFormulaName)
        {
            inputResults.ThrowIfNull(nameof(inputResults));

            // if input stimulus is speech, no conversion is required
            if (inputStimulusType == InputStimulusType.Speech)
            {
                return inputResults;
            }

            // The first entry's unit is remembered so that the final conversion in
            // ToSinusoidOutputResults restores it; all entries are taken to share it.
            var cachedLevelUnit = inputResults.First().Value.LevelUnit;
            var isNonAcoustic = _environmentsFeature.FeaturePresets[presetIndex].Environment.Position
                .IsNonAcousticEnvironment;

            // All arithmetic below works in dB SPL, so every entry is converted first and re-keyed
            // by its InputLevel; two entries with the same InputLevel make ToDictionary throw.
            var convertedToAcoustic = inputResults
                .Select(keyValuePair => _acousticViewConversionService.ConvertToAcousticView(
                    keyValuePair.Value, keyValuePair.Value.CouplerMode,
                    LevelUnit.dBSPL, fittingFormulaName, isNonAcoustic))
                .ToDictionary(spectrum => spectrum.InputLevel);

            // FirstOrDefault on a dictionary yields a default pair with key 0 when nothing
            // matches, which is why the key is compared with 0 next.
            var (inputLevelSoft, softInputResults) =
                convertedToAcoustic.FirstOrDefault(inputResult => inputResult.Value.InputLevelCategory ==
                                                                  InputLevelCategory.Soft);

            if (inputLevelSoft == 0)
            {
                throw new ArgumentException("No soft level entry found in input");
            }

            var (inputLevelLoud, loudInputResults) = convertedToAcoustic.FirstOrDefault(inputResult =>
                inputResult.Value.InputLevelCategory == InputLevelCategory.Loud);

            if (inputLevelLoud == 0)
            {
                throw new ArgumentException("No loud level entry found in input");
            }
            // The loud spectrum is interpolated onto the soft spectrum's band definition so both
            // level lists line up index by index for the ratio calculation.
            var softOutputSpectrum = softInputResults.GetOutputSpectrum(Bandwidth.ThirdOctave);
            var softSpectrumDefinition =
                softOutputSpectrum.Definition;
            var softSpectrumLevelsConvertedSpectrumDefinition = loudInputResults
                .GetOutputSpectrum(Bandwidth.ThirdOctave).AdaptWithInterpolation(softSpectrumDefinition);

            var sinusoidCompressionRatios = BuildCompressionRatios(inputLevelSoft, inputLevelLoud,
                softOutputSpectrum.Levels, softSpectrumLevelsConvertedSpectrumDefinition.Levels);

            // Sinusoid stimuli are requested for the same input levels on the soft band
            // definition. The microphone location effect is included only when the environment is
            // acoustic.
            var sinusoidInputs = _inputStimulusProviderService.GetThirdOctaveBandwidthInputStimulus(
                inputResults.Keys.AsArray(), InputStimulusType.Sinusoid, presetIndex,
                fittingFormulaName,
                outputSpectrumDefinition: softSpectrumDefinition,
                includeMicrophoneLocationEffectInInput: !isNonAcoustic);

            var result = ToSinusoidOutputResults(inputStimulusType,
                convertedToAcoustic,
                softSpectrumDefinition,
                sinusoidCompressionRatios,
                sinusoidInputs, cachedLevelUnit, fittingFormulaName, isNonAcoustic);
            return result;
        }

        /// <summary>
        /// Each entry's output levels are re-derived for sinusoids, wrapped with the matching
        /// sinusoid stimulus, and converted back to the cached unit. Results stay under the
        /// original keys.
        /// </summary>
        private Dictionary<int, FittingSpectrum> ToSinusoidOutputResults(InputStimulusType inputStimulusType,
            IReadOnlyDictionary<int, FittingSpectrum> inputsReadyToConvert,
            SpectrumDefinition spectrumDefinition, IReadOnlyList<double> compressionRatios,
            IReadOnlyDictionary<int, Spectrum> sinusoidInputs,
            LevelUnit cachedLevelUnit, FittingFormulaName fittingFormulaName, bool isNonAcoustic)
        {
            var sinusoidResults = new Dictionary<int, FittingSpectrum>();

            foreach (var keyValuePair in inputsReadyToConvert)
            {
                _categorizedLogger.Debug($"Input level {keyValuePair.Key}");
                var fittingSpectrum = keyValuePair.Value;

                var levels1 = fittingSpectrum.GetOutputSpectrum(Bandwidth.ThirdOctave);
                // The long-term average speech spectrum at this entry's input level, on the same
                // bands, gives each band's speech input level.
                var otherLevels = _inputStimulusDataProvider.GetLtassThirdOctaveBandwidthAtLevel(keyValuePair.Key)
                    .AdaptWithInterpolation(spectrumDefinition);

                var sinusoidOutputLevels = ConvertSpeechToSinusoid(
                    levels1.Levels, compressionRatios,
                    keyValuePair.Key, otherLevels.Levels);

                var inputLevelCategory = FittingSpectrum.GetInputLevelCategory(keyValuePair.Key);

                // The stimulus is matched by input level category, not by exact key; First throws
                // if no stimulus shares the category.
                var stimulusInput = sinusoidInputs.First(i =>
                    FittingSpectrum.GetInputLevelCategory(i.Key) == inputLevelCategory).Value;

                _categorizedLogger.Debug("Compression ratios", string.Join(", ", compressionRatios));
                _categorizedLogger.Debug("Sinusoid output", string.Join(", ", sinusoidOutputLevels));

                var outputSpectrum = new FittingSpectrum(new Spectrum(sinusoidOutputLevels, levels1.Definition),
                    fittingSpectrum.Bandwidth, stimulusInput,
                    fittingSpectrum.InputLevel, fittingSpectrum.CouplerMode,
                    inputStimulusType, fittingSpectrum.LevelUnit);

                var convertedToOutput = _acousticViewConversionService.ConvertToAcousticView(
                    outputSpectrum,
                    outputSpectrum.CouplerMode, cachedLevelUnit, fittingFormulaName, isNonAcoustic);
                sinusoidResults.Add(keyValuePair.Key, convertedToOutput);
            }

            return sinusoidResults;
        }

        /// <summary>
        /// Each band's ratio is the input level change divided by the output level change. Example:
        /// soft 50 and loud 80 give 30; outputs 60 and 75 give 30 / 15 = 2.0. An equal output in
        /// both yields infinity under double division.
        /// </summary>
        private static IReadOnlyList<double> BuildCompressionRatios(int inputLevel1, int inputLevel2,
            IReadOnlyList<double> levels1, IReadOnlyList<double> levels2)
        {
            var inputLevelDifference = inputLevel2 - inputLevel1;
            var levelDifference = levels2.Select((level, index) => inputLevelDifference /
                                                                   (level - levels1[index]))
                .ToArray();
            return levelDifference;
        }

        /// <summary>
        /// Each band's speech output is shifted by how far the overall input level lies above that
        /// band's speech level, divided by the band's ratio. Example: output 70, input 65, band
        /// level 55, ratio 2 gives 70 + 10 / 2 = 75.
        /// </summary>
        private static IReadOnlyList<double> ConvertSpeechToSinusoid(IReadOnlyList<double> speechLevels,
            IReadOnlyList<double> compressionRatios, int inputLevel, IReadOnlyList<double> inputLevels)
        {
            //To clarify the formulae below: there is no need to do (x-a)*r+a because we are going - from a to b - and back - in one step.
            var ltassOutputBandsDuringDiscreteCalibration = speechLevels
                .Select((t, index) => t + (inputLevel - inputLevels[index]) /
                                      compressionRatios[index])
                .ToList();
            return ltassOutputBandsDuringDiscreteCalibration;
        }
    }
}
