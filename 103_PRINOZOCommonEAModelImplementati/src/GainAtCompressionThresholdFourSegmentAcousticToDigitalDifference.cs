/*
 * Computes, for each frequency, how far a 50-level tone passed through the acoustic input to
 * acoustic output sub-chain departs from a nominal 20 of gain, with the MECO gain and OCL channel
 * stages replaced by placeholders. The placeholders read a decorator that keeps the wrapped
 * presets' thresholds but sets all three kneepoint gains to 20 and the expansion and third
 * compression ratios to 1, and turns off equalizer slider gain. The composite calculation is built
 * on first use and dropped whenever a rebindable input is set, so the next call rebuilds it from
 * the current inputs. Change events of the inputs and of the built calculation are re-raised as
 * this object's ModelChanged.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using PRINOZO.Common.ComponentFramework;
using PRINOZO.Common.ComponentFramework.Data;
using PRINOZO.Common.EAModel.Implementation.ElectricalFirmware;
using PRINOZO.Common.EAModel.Inputs;

namespace PRINOZO.Common.EAModel.Implementation
{
    public class GainAtCompressionThresholdFourSegmentAcousticToDigitalDifference : IModelCalculation
    {
        public event EventHandler<ModelChangedEventArgs> ModelChanged;

        private IModelInputMeco _mecGainStore;

        /// <summary>
        /// Rebindable, so the setter can run again after construction; clearing the cached
        /// calculation makes the next use rebuild it around the new input.
        /// </summary>
        [NeedsDependency(Rebindable = true)]
        private IModelInputMeco MECGain
        {
            get => _mecGainStore;
            set
            {
                _calculation = null;
                _mecGainStore = value;
                _mecGainStore.ModelChanged += (sender, args) => ModelChanged?.Invoke(this, args);
            }
        }

        /// <summary>
        /// Level of every probe tone; it is subtracted again from each output level.
        /// </summary>
        private static readonly double[] StimulusLevel = new[] {50.0};
        /// <summary>
        /// Matches the flat kneepoint gain forced by the decorator, so a chain that applies exactly
        /// that gain reports 0.
        /// </summary>
        private const double NominalDigitalGain = 20d;
        private IModelInputVolumeControl _inputVolumeStore;

        [NeedsDependency(Rebindable = true)]
        private IModelInputVolumeControl InputVolume
        {
            get => _inputVolumeStore;
            set
            {
                _calculation = null;
                _inputVolumeStore = value;
                _inputVolumeStore.ModelChanged += (sender, args) => ModelChanged?.Invoke(this, args);
            }
        }

        private IModelInputEqualizer _inputEqualizerStore;

        /// <summary>
        /// Optional: it may be null, so the setter only subscribes when a value is present, and the
        /// decorator copes with a null equalizer.
        /// </summary>
        [NeedsDependency(Rebindable = true, Required = false)]
        private IModelInputEqualizer InputEqualizer
        {
            get => _inputEqualizerStore;
            set
            {
                _calculation = null;
                _inputEqualizerStore = value;
                if (_inputEqualizerStore != null)
                {
                    _inputEqualizerStore.ModelChanged += (sender, args) => ModelChanged?.Invoke(this, args);
                }
            }
        }

        [NeedsDependency]
        private IModelStageCollection _fullModel;
        private IModelCalculation _calculation;

        private IModelCalculation Calculation
        {
            get
            {
                if (_calculation == null)
                {
                    // One decorator serves as both the MECO input and the equalizer input, and the
                    // same instance is given to both placeholders, so they read the same nominal
                    // presets.
                    var decorator = new MECGainDecorator(MECGain, InputEqualizer);
                    _calculation = ExtendCompositeModelTransformationFourSegment.CreateModelWithMecoStandIn(
                        _fullModel.SubModel(ModelStageType.AcousticInput, ModelStageType.AcousticOutput),
                        _fullModel.GetStageByClass<MECGainStage>().CreatePlaceholder(decorator, InputVolume, decorator, null),
                        _fullModel.GetStageByClass<OCLChannelGainStage>().CreatePlaceholder(decorator, null));
                    // Only a newly built calculation is subscribed to; cached instances are not
                    // subscribed again.
                    _calculation.ModelChanged += (sender, args) => ModelChanged?.Invoke(this, args);
                }
                return _calculation;
            }
        }

        /// <summary>
        /// Each input frequency is sent through as its own 50-level tone, and the input levels are
        /// ignored. Example: an output of 75 gives 75 - 50 - 20 = 5.
        /// </summary>
        public Spectrum ProcessTowardsEar(Spectrum input, MecoModelInputSource modelInputSource, ref IntermediateModelData intermediateModelData)
        {
            return new Spectrum(ExtendModelCalculationForTones.ProcessTonesIndependentlyTowardsEar(Calculation, input.Definition.Frequencies.Select(fq => new Tone(fq, StimulusLevel[0])), modelInputSource).Select(t => t.Level - StimulusLevel[0] - NominalDigitalGain), input.Definition);
        }

        public DigitalInstrumentValues GetCurrentModelInputs()
        {
            return Calculation.GetCurrentModelInputs();
        }

        /// <summary>
        /// Exposes the wrapped MECO input with every preset swapped for a nominal version. The
        /// equalizer presets it reports are those same nominal objects.
        /// </summary>
        protected class MECGainDecorator : IModelInputMeco, IModelInputEqualizer
        {
            public event EventHandler<ModelChangedEventArgs> ModelChanged;
            /// <summary>
            /// Length of each fixed per-channel array handed out by the preset wrapper.
            /// </summary>
            private const int _numberOfChannels = 24;

            private readonly IModelInputMeco _wrapped;

            public MECGainDecorator(IModelInputMeco wrapped, IModelInputEqualizer wrappedEqualizer)
            {
                _wrapped = wrapped;
                // One wrapper per wrapped preset. ToDictionary throws if two presets report the
                // same input source.
                var presets = wrapped.MecoPresets.Values.Select(v =>
                    new MemorySpecificMECGainDecorator(v)).ToArray();
                MecoPresets = presets.ToDictionary(
                    v => v.ModelInputSource, v => (IModelInputMecoPreset)v);
                // Only sources that the wrapped equalizer also has get an equalizer preset; with
                // no equalizer, or no presets, this dictionary is empty.
                EqualizerPresets = presets.Where(v => wrappedEqualizer?.EqualizerPresets?.ContainsKey(v.ModelInputSource) == true).ToDictionary(
                    v => v.ModelInputSource, v => (IModelInputEqualizerPreset)v);
            }

            /// <summary>
            /// Passes thresholds, limits and identifiers through from the wrapped preset, but
            /// returns fixed arrays for gains, ratios and equalizer values.
            /// </summary>
            protected class MemorySpecificMECGainDecorator : IModelInputMecoPreset, IModelInputEqualizerPreset
            {
                private readonly IModelInputMecoPreset _wrapped;
                
                public event EventHandler<ModelChangedEventArgs> ModelChanged;

                public MemorySpecificMECGainDecorator(IModelInputMecoPreset wrapped)
                {
                    _wrapped = wrapped;
                }

                /// <summary>
                /// The arrays are static and shared by every wrapper; callers receive them as
                /// read-only lists.
                /// </summary>
                private static readonly double[] _ones = Enumerable.Repeat(1.0, _numberOfChannels).ToArray();
                private static readonly double[] _nominal = Enumerable.Repeat(20.0, _numberOfChannels).ToArray();
                public IReadOnlyList<double> ThresholdKneepoint1 => _wrapped.ThresholdKneepoint1;
                public IReadOnlyList<double> ThresholdKneepoint2 => _wrapped.ThresholdKneepoint2;
                public IReadOnlyList<double> ThresholdKneepoint3 => _wrapped.ThresholdKneepoint3;
                public IReadOnlyList<double> GainAtThresholdKneepoint1 => _nominal;
                public IReadOnlyList<double> GainAtThresholdKneepoint2 => _nominal;
                public IReadOnlyList<double> GainAtThresholdKneepoint3 => _nominal;
                public IReadOnlyList<double> ExpansionRatio => _ones;
                public IReadOnlyList<double> CompressionRatio3 => _ones;
                public IReadOnlyList<double> OCLThreshold => _wrapped.OCLThreshold;
                public bool IsWideBandOclEnabled => _wrapped.IsWideBandOclEnabled;
                /// <summary>
                /// Zero for each channel, used for band gain and equalizer slider gain.
                /// </summary>
                private static readonly double[] Zeros = new double[_numberOfChannels];
                public static IEnumerable<double> DSPBandGain => Zeros;
                public MecoModelInputSource ModelInputSource => _wrapped.ModelInputSource;

                /// <summary>
                /// Together with the zero slider gains, this keeps the equalizer from adding gain
                /// in the placeholder chain.
                /// </summary>
                public bool ApplyEqualizerSliderGain => false;

                public IReadOnlyList<double> EqualizerSliderGain => Zeros;
                public ParameterIdentifier GainAtThresholdKneepoint1ParameterIdentifier => _wrapped.GainAtThresholdKneepoint1ParameterIdentifier;
                public IReadOnlyList<double> OclThresholdMaximumValue => _wrapped.OclThresholdMaximumValue;
                public IReadOnlyList<double> GainMaximumValue => _wrapped.GainMaximumValue;
                public IReadOnlyList<double> OclThresholdMaximumDigitalValues => _wrapped.OclThresholdMaximumDigitalValues;
                public double ThresholdQuantumValue => _wrapped.ThresholdQuantumValue;
                public int PresetIndex => _wrapped.PresetIndex;
            }

            public IReadOnlyDictionary<MecoModelInputSource, IModelInputMecoPreset> MecoPresets { get; }
            
            public IReadOnlyList<double> FullOnGainShaping => _wrapped.FullOnGainShaping;

            public IReadOnlyList<double> DirectionalGainLimit => _wrapped.DirectionalGainLimit;


            public IReadOnlyDictionary<MecoModelInputSource, IModelInputEqualizerPreset> EqualizerPresets { get; }
        }
    }
}
