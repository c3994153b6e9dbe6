/*
 * Computes a gain for each frequency bin from a three-kneepoint gain curve for the chosen input
 * source. It then adds equalizer slider gain and volume-control gain, and subtracts acclimation
 * reduction when that applies. Dependencies are injected into the attributed fields.
 * OnDependenciesResolved must run before ProcessTowardsEar or GetCurrentModelInputs, because it
 * builds the preset dictionary keyed by source and forwards the inputs' change events as this
 * stage's ModelChanged. Kneepoints and gains are defined on the MECO spectrum definition and are
 * adapted to the input's definition on every call. When the new calculation is enabled and not
 * suppressed, a compressor time-constant offset shifts non-puretone input levels before the curve
 * is applied.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Linq;
using PRINOZO.Common.ComponentFramework;
using PRINOZO.Common.ComponentFramework.Data;
using PRINOZO.Common.EAModel.Constants;
using PRINOZO.Common.EAModel.Inputs;
using PRINOZO.Common.Extensions.System;
using PRINOZO.Common.Logging;

namespace PRINOZO.Common.EAModel.Implementation.ElectricalFirmware {
    public class MECGainStage : IModelStage, IModelCalculation, IModelChangeNotifier, ICareAboutPuretoneHistory, IDependencyResolutionListener, IMecGainStageOffsetProvider {
        /// <summary>
        /// Set once in the constructor. It turns on both the time-constant offset on the input and
        /// its entry in GetCurrentModelInputs.
        /// </summary>
        private readonly bool _supportsNewCompressorMecCalculation;

        [NeedsDependency(Rebindable = true)]
        private IModelInputVolumeControl _inputVolume;

        [NeedsDependency]
        private IConstantSet _constantSet;

        [NeedsDependency]
        private IModelSpectrumProvider _modelSpectrumProvider;

        [NeedsDependency(Required = false)]
        private readonly IModelInputGainAcclimationReduction _inputGainAcclimation;

        [NeedsDependency(Rebindable = true, Required = false)]
        private IModelInputEqualizer _equalizer;

        [NeedsDependency(Rebindable = true)]
        private IModelInputMeco _presetBasedMeco;

        [NeedsDependency(Required = false, Rebindable = true)]
        private IModelInputMecoStreaming _streamingMeco;

        /// <summary>
        /// Presets per source, filled by OnDependenciesResolved. Every lookup for a source that is
        /// not a key throws KeyNotFoundException.
        /// </summary>
        private Dictionary<MecoModelInputSource, IModelInputMecoPreset> _modelInputDictionary;

        /// <summary>
        /// Ratios are clamped to these bounds before use.
        /// </summary>
        private const double MinExpansionRatio = 0.00774999987334013;
        private const double MaxExpansionRatio = 1;
        /// <summary>
        /// A ratio below 1 is raised to 1, which gives slope 1/1 - 1 = 0, so gain stays flat above
        /// kneepoint 3. At the maximum of 10 the slope is 1/10 - 1 = -0.9 dB per dB.
        /// </summary>
        private const double MinCompressionRatio = 1;
        private const double MaxCompressionRatio = 10;

        /// <summary>
        /// Filled on first read of the SpectrumDefinition property.
        /// </summary>
        private SpectrumDefinition _spectrumDefinition;
        private Spectrum _compressorTimeConstantOffset;
        /// <summary>
        /// True while a suppression scope is open, and makes CompressorTimeConstantOffset return
        /// null. It is a single bool, not a count, so the end callback of any scope clears it.
        /// </summary>
        private bool _suppressApplyingCompressorTimeConstantOffsets;

        public event EventHandler<ModelChangedEventArgs> ModelChanged;

        /// <summary>
        /// Stores only the flag. Dependencies arrive through the attributed fields, or are set
        /// directly by CreatePlaceholder.
        /// </summary>
        public MECGainStage(bool supportsNewCompressorMecCalculation,
                            ICategorizedLogger logger = null) {
            _supportsNewCompressorMecCalculation = supportsNewCompressorMecCalculation;
        }

        #region IDependencyResolutionListener Implementation

        /// <summary>
        /// Each call adds another set of forwarding handlers and rebuilds the dictionary. Volume
        /// and preset inputs must be bound before the call; acclimation and streaming inputs may be
        /// absent.
        /// </summary>
        public void OnDependenciesResolved() {
            _inputVolume.ModelChanged += (sender, args) => ModelChanged?.Invoke(this, args);
            _presetBasedMeco.ModelChanged += (sender, args) => ModelChanged?.Invoke(this, args);
            if (_inputGainAcclimation != null) {
                _inputGainAcclimation.ModelChanged += (sender, args) => ModelChanged?.Invoke(this, args);
            }
            _modelInputDictionary = _presetBasedMeco.MecoPresets.ToDictionary();
            if (_streamingMeco?.StreamingMecoInputs != null) {
                // Streaming inputs join the same dictionary under their own source key.
                // Dictionary.Add throws if that key is already among the presets.
                _modelInputDictionary.Add(_streamingMeco.StreamingMecoInputs.ModelInputSource, _streamingMeco.StreamingMecoInputs);
                _streamingMeco.StreamingMecoInputs.ModelChanged += (sender, args) => ModelChanged?.Invoke(this, args);
            }
        }

        #endregion

        /// <summary>
        /// Takes the puretone flag from the intermediate data when it is supplied, and otherwise
        /// asks the spectrum whether it is a single tone.
        /// </summary>
        public Spectrum ProcessTowardsEar(Spectrum input, MecoModelInputSource modelInputSource, ref IntermediateModelData intermediateModelData) {
            var isSingleTone = intermediateModelData?.IsPuretoneInput ?? input.IsSingleTone;
            return ProcessTowardsEar(input, isSingleTone, modelInputSource, ref intermediateModelData);
        }

        /// <summary>
        /// Each bin's level is compared with kneepoints 1 to 3 in turn. Below TK1 the gain follows
        /// GTK1 with the expansion slope, between kneepoints it interpolates linearly between their
        /// gains, and at or above TK3 it follows GTK3 with the compression slope. Example: TK1=40,
        /// TK2=60, GTK1=20, GTK2=10 and level 50 give slope (10-20)/20 = -0.5 and gain 10 +
        /// (-0.5)(50-60) = 15.
        /// </summary>
        public Spectrum ProcessTowardsEar(Spectrum input,
                                          bool doPuretoneProcessing,
                                          MecoModelInputSource modelInputSource,
                                          ref IntermediateModelData intermediateModelData) {
            // Creates the intermediate data when the caller passes null, so the caller receives it
            // through the ref. It records the input before any offset is added.
            intermediateModelData = intermediateModelData ?? new IntermediateModelData();
            intermediateModelData.MecoGainStageInput = input;
            var resultOut = new double[input.Count];
            // Adapting to the input's definition lets the kneepoints and gains be indexed by the
            // input's frequencies. This line throws first when the source has no preset.
            var thresholdsIn = GetThresholds(modelInputSource, input.Definition);
            var gainAtThresholds = GetGainAtThresholds(modelInputSource, input.Definition);

            var currentPresetData = _modelInputDictionary[modelInputSource];
            // Slope below kneepoint 1 is 1/ER - 1 with ER clamped to its bounds, so the gain
            // falls as the level drops below the first kneepoint.
            var expansionGainSpectrum = new Spectrum(currentPresetData.ExpansionRatio
                                                                      .Select(x => (1 / LimitExpansionRatio(x)) - 1), SpectrumDefinition)
                .AdaptTo(input.Definition);
            // The compression slope is 1/CR3 - 1 with CR3 clamped. For example, CR3 = 2 gives
            // -0.5, so each dB above TK3 lowers the gain by half a dB.
            var compressionGainSpectrum = new Spectrum(currentPresetData.CompressionRatio3
                                                                        .Select(x => (1 / LimitCompressionRatio(x)) - 1), SpectrumDefinition)
                .AdaptTo(input.Definition);

            var adjustedInput = input;
            // The offset applies only to non-puretone input. The shifted levels drive every
            // kneepoint comparison below.
            if ((!doPuretoneProcessing) && (CompressorTimeConstantOffset is { } td)) {
                adjustedInput = input + CompressorTimeConstantOffsetSpectrum(input.Definition, td);
            }

            // i advances once per frequency, so resultOut follows the order of Frequencies and has
            // one entry per bin.
            var i = 0;
            foreach (var b in adjustedInput.Frequencies.ToArray()) {
                // threshold 1
                var thresholdIn = thresholdsIn[0];
                var gainAtThreshold = gainAtThresholds[0];
                var inputLessThreshold = adjustedInput[b] - thresholdIn[b];
                // A level exactly at a kneepoint is not below it, so it falls through to the next
                // segment. A level equal to TK1 therefore gets GTK2 + slope*(TK1-TK2) = GTK1,
                // which keeps the curve continuous.
                if (inputLessThreshold < 0) {
                    resultOut[i] = gainAtThreshold[b] + expansionGainSpectrum[b] * inputLessThreshold;
                    ++i;
                    continue;
                }

                var oldThresholdIn = thresholdIn;
                thresholdIn = thresholdsIn[1];
                var oldGainAtThreshold = gainAtThreshold;
                gainAtThreshold = gainAtThresholds[1];
                inputLessThreshold = adjustedInput[b] - thresholdIn[b];
                if (inputLessThreshold < 0) {
                    // The spacing is always positive here, because this branch is reached only
                    // when TK1 <= level < TK2. Equal kneepoints therefore never divide by zero.
                    var thresholdDistance = thresholdIn[b] - oldThresholdIn[b];
                    var slope = (gainAtThreshold[b] - oldGainAtThreshold[b]) / thresholdDistance;
                    resultOut[i] = gainAtThreshold[b] + slope * inputLessThreshold;
                    ++i;
                    continue;
                }

                oldThresholdIn = thresholdIn;
                thresholdIn = thresholdsIn[2];
                oldGainAtThreshold = gainAtThreshold;
                gainAtThreshold = gainAtThresholds[2];
                inputLessThreshold = adjustedInput[b] - thresholdIn[b];
                if (inputLessThreshold < 0) {
                    // Same interpolation between kneepoints 2 and 3, with k the spacing and g the
                    // slope. k is positive for the same reason as above.
                    var k = thresholdIn[b] - oldThresholdIn[b];
                    var g = (gainAtThreshold[b] - oldGainAtThreshold[b]) / k;
                    resultOut[i] = gainAtThreshold[b] + g * inputLessThreshold;
                    ++i;
                    continue;
                }

                // For example, CR3 = 2 and a level 10 dB above TK3 give GTK3 + (-0.5)(10) = GTK3 -
                // 5.
                resultOut[i] = gainAtThreshold[b] + compressionGainSpectrum[b] * inputLessThreshold;
                ++i;
            }

            // Slider gain is added only when an equalizer is bound, has a preset for this source,
            // and that preset enables it. The gain values are read by bin position n.
            if (_equalizer?.EqualizerPresets.TryGetValue(modelInputSource, out var equalizerPreset) ?? false) {
                if (equalizerPreset.ApplyEqualizerSliderGain) {
                    var equalizerSliderGain = _equalizer.EqualizerPresets[modelInputSource].EqualizerSliderGain;
                    for (var n = 0; n < adjustedInput.Count; n++) {
                        resultOut[n] += equalizerSliderGain[n];
                    }
                }
            }

            // A single value, chosen by the volume input's table set (cast to the taper type) and
            // index, is added equally to every bin.
            var volumeControlGain = _constantSet.GetConstant<IVolumeControlGain>(ConstantTargets.OutputProcessing)[(VolumeControlGainTaperType)_inputVolume.VolumeControlTableSet, _inputVolume.VolumeControlIndex];

            for (var m = 0; m < adjustedInput.Count; m++) {
                resultOut[m] += volumeControlGain;
            }

            // Reduction is subtracted only when acclimation is bound and reports that it is
            // applied in modeling. Its length must equal the bin count or
            // InvalidOperationException is thrown.
            if (_inputGainAcclimation?.GainAcclimationReductionAppliedInModeling ?? false) {
                var reductionValues = _inputGainAcclimation.GetReductionValues();

                if (reductionValues.Length != resultOut.Length) {
                    throw new InvalidOperationException(FormattableString.Invariant($"The length of gain acclimation values array ({reductionValues.Length}) is different than the length of result array ({resultOut.Length})."));
                }

                for (var n = 0; n < adjustedInput.Count; n++) {
                    resultOut[n] -= reductionValues[n];
                }
            }

            return new Spectrum(resultOut, adjustedInput.Definition);
        }

        /// <summary>
        /// Reports only the source converted from 0, whatever source processing used. The volume
        /// level is the same constant lookup that ProcessTowardsEar adds.
        /// </summary>
        public DigitalInstrumentValues GetCurrentModelInputs() {
            var output = new DigitalInstrumentValues();
            var digitalOutputSourceType = MecoModelInputTypeExtensions.ToMecoModelInputSource(0);
            output.Add("TK1", _modelInputDictionary[digitalOutputSourceType].ThresholdKneepoint1);
            output.Add("TK2", _modelInputDictionary[digitalOutputSourceType].ThresholdKneepoint2);
            output.Add("TK3", _modelInputDictionary[digitalOutputSourceType].ThresholdKneepoint3);
            output.Add("ER", _modelInputDictionary[digitalOutputSourceType].ExpansionRatio);
            output.Add("CR3", _modelInputDictionary[digitalOutputSourceType].CompressionRatio3);
            output.Add("GTK1", _modelInputDictionary[digitalOutputSourceType].GainAtThresholdKneepoint1);
            output.Add("GTK2", _modelInputDictionary[digitalOutputSourceType].GainAtThresholdKneepoint2);
            output.Add("GTK3", _modelInputDictionary[digitalOutputSourceType].GainAtThresholdKneepoint3);
            output.Add("VolumeControlTableSet", _inputVolume.VolumeControlTableSet);
            output.Add("VolumeControlIndex", _inputVolume.VolumeControlIndex);
            output.Add("Volume Control Level", _constantSet.GetConstant<IVolumeControlGain>(ConstantTargets.OutputProcessing)[(VolumeControlGainTaperType)_inputVolume.VolumeControlTableSet, _inputVolume.VolumeControlIndex]);
            if (_supportsNewCompressorMecCalculation) {
                output.Add("Compressor Time Constant Offset", _constantSet.GetConstant<ICompressorTimeConstantOffset>(ConstantTargets.General).Values);
            }

            return output;
        }

        /// <summary>
        /// Example: 0 becomes MinExpansionRatio and 1.5 becomes 1. NaN is returned unchanged, since
        /// both comparisons are false.
        /// </summary>
        public static double LimitExpansionRatio(double x) {
            if (x > MaxExpansionRatio) {
                return MaxExpansionRatio;
            }

            return (x < MinExpansionRatio) ? MinExpansionRatio : x;
        }

        /// <summary>
        /// Example: 0.5 becomes 1 and 12 becomes 10. NaN is returned unchanged.
        /// </summary>
        public static double LimitCompressionRatio(double x) {
            if (x > MaxCompressionRatio) {
                return MaxCompressionRatio;
            }

            return x < MinCompressionRatio ? MinCompressionRatio : x;
        }

        /// <summary>
        /// Requires the spectrum provider to be bound before the first read.
        /// </summary>
        private SpectrumDefinition SpectrumDefinition {
            get {
                if (_spectrumDefinition == null) { _spectrumDefinition = _modelSpectrumProvider.GetMECOSpectrumDefinition(); }
                return _spectrumDefinition;
            }
        }

        private Spectrum CompressorTimeConstantOffsetSpectrum(SpectrumDefinition definition, IReadOnlyList<double> compressorTimeConstantOffsetValues) {
            Spectrum GetCompressorTimeConstantOffsetSpectrum() {
                return new Spectrum(compressorTimeConstantOffsetValues, definition);
            }

            return ThreadSafe.LazyInit(ref _compressorTimeConstantOffset, GetCompressorTimeConstantOffsetSpectrum);
        }

        /// <summary>
        /// Returns kneepoints 1, 2 and 3 in that order; ProcessTowardsEar reads them as indices 0
        /// to 2.
        /// </summary>
        private List<Spectrum> GetThresholds(MecoModelInputSource modelInputSource, SpectrumDefinition definition) {
            return new List<Spectrum> {
                new Spectrum(_modelInputDictionary[modelInputSource].ThresholdKneepoint1, SpectrumDefinition).AdaptTo(definition),
                new Spectrum(_modelInputDictionary[modelInputSource].ThresholdKneepoint2, SpectrumDefinition).AdaptTo(definition),
                new Spectrum(_modelInputDictionary[modelInputSource].ThresholdKneepoint3, SpectrumDefinition).AdaptTo(definition)
            };
        }

        /// <summary>
        /// Gains in the same order as the kneepoints, so index k pairs with threshold k.
        /// </summary>
        private List<Spectrum> GetGainAtThresholds(MecoModelInputSource modelInputSource, SpectrumDefinition definition) {
            return new List<Spectrum> {
                new Spectrum(_modelInputDictionary[modelInputSource].GainAtThresholdKneepoint1, SpectrumDefinition).AdaptTo(definition),
                new Spectrum(_modelInputDictionary[modelInputSource].GainAtThresholdKneepoint2, SpectrumDefinition).AdaptTo(definition),
                new Spectrum(_modelInputDictionary[modelInputSource].GainAtThresholdKneepoint3, SpectrumDefinition).AdaptTo(definition)
            };
        }

        #region IModelStage Implementation

        public ModelStageType ModelStageType => ModelStageType.MECGainStage;

        #endregion

        /// <summary>
        /// Builds a stage sharing this stage's constants and spectrum provider but using the given
        /// inputs; the copy applies no acclimation reduction.
        /// </summary>
        public MECGainStage CreatePlaceholder(IModelInputMeco mecValues,
                                              IModelInputVolumeControl volumeValues,
                                              IModelInputEqualizer equalizer,
                                              IModelInputMecoStreaming streamingMeco = null) {
            var placeholder = new MECGainStage(_supportsNewCompressorMecCalculation) {
                _constantSet = _constantSet,
                _presetBasedMeco = mecValues,
                _inputVolume = volumeValues,
                _streamingMeco = streamingMeco,
                _equalizer = equalizer,
                _modelSpectrumProvider = _modelSpectrumProvider
            };
            // Called here so the placeholder can be used at once: it wires change forwarding and
            // builds the dictionary from mecValues and streamingMeco. mecValues and volumeValues
            // must therefore be non-null, while equalizer may be null.
            placeholder.OnDependenciesResolved();
            return placeholder;
        }

        /// <summary>
        /// Turns the offset off until the returned object's end callback clears the flag.
        /// </summary>
        public IDisposable SuppressApplyingCompressorTimeConstantOffset() {
            _suppressApplyingCompressorTimeConstantOffsets = true;
            return new DisposableTransaction(EndTransactionCallback);
        }

        private void EndTransactionCallback() {
            _suppressApplyingCompressorTimeConstantOffsets = false;
        }

        /// <summary>
        /// Read on every access, so toggling suppression takes effect on the next ProcessTowardsEar
        /// call.
        /// </summary>
        public IReadOnlyList<double> CompressorTimeConstantOffset =>
            _supportsNewCompressorMecCalculation && !_suppressApplyingCompressorTimeConstantOffsets
                ? _constantSet.GetConstant<ICompressorTimeConstantOffset>(ConstantTargets.General).Values
                : null;
    }
}
