/*
 * Computes and caches the output spectrum for a 24-channel broadband input held at one fixed
 * maximum level. It runs a sub-model whose MEC gain and OCL channel gain stages are swapped for
 * placeholders fed by a decorator. The decorator wraps the bound MEC and volume stores and fixes
 * several per-preset values: kneepoint gains at 20.0, expansion and compression ratios at 1.0, OCL
 * thresholds at the digital minimum constants, equalizer slider gain at zero, and the volume index
 * at a taper zero position. Change events from the stores or from the built calculation clear the
 * cached result and are re-raised by this object.
 */
using System.Collections.Generic;
using System.Linq;
using PRINOZO.Common.ComponentFramework;
using PRINOZO.Common.ComponentFramework.Data;
using PRINOZO.Common.EAModel.Constants;
using PRINOZO.Common.EAModel.Implementation.ElectricalFirmware;
using PRINOZO.Common.EAModel.Inputs;
using PRINOZO.Common.Extensions.System;

namespace PRINOZO.Common.EAModel.Implementation
{
    /// <summary>
    /// Computes the output level with every channel driven at the maximum input level, through a
    /// model whose limiter thresholds are held at the minimum digital values. The result is kept
    /// until the model or one of its inputs changes.
    /// </summary>
    public class HiOutputLevelMinOCLThresholdFourSegment_dBSPL : IModelCalculation, IModelChangeNotifier
    {
        /// <summary>
        /// Read by the decorator for the minimum OCL thresholds and the volume control gain table.
        /// </summary>
        [NeedsDependency] private IConstantSet _constantSet;
        private IModelInputMeco _mecGainStore;
        private IModelInputVolumeControl _inputVolumeStore;

        /// <summary>
        /// Only element 0 is read, and it fills every one of the 24 channels of the maximum input.
        /// </summary>
        private readonly double[] MAX_INPUT_LEVEL = new[] { 110.0 };
        private const int numberOfChannels = 24;
        /// <summary>
        /// Null means the next ProcessTowardsEar recomputes. It is cleared by every forwarded
        /// change event and by rebinding either store.
        /// </summary>
        private Spectrum _result;
        [NeedsDependency] private IModelStageCollection _fullModel;
        /// <summary>
        /// Null until Calculation first builds it through CreateCalculation; setting it back to
        /// null forces a rebuild with the current stores.
        /// </summary>
        private IModelCalculation _calculation;

        /// <summary>
        /// Rebinding drops the cached calculation and result so the next access rebuilds them with
        /// the new store. Each assignment adds another forwarding handler; earlier ones are not removed.
        /// </summary>
        [NeedsDependency(Rebindable = true)]
        private IModelInputMeco MECGain
        {
            get { return _mecGainStore; }
            set
            {
                _calculation = null;
                _result = null;
                // The cast on the next line needs the bound store to also implement
                // IModelChangeNotifier; any other store throws InvalidCastException at binding.
                _mecGainStore = value;
                ((IModelChangeNotifier)_mecGainStore).ModelChanged += (sender, args) => { _result = null; ModelChanged?.Invoke(this, args); };
            }
        }

        /// <summary>
        /// Same rebinding rule as MECGain: the cached calculation and result are cleared and a forwarding
        /// handler is added on each assignment.
        /// </summary>
        [NeedsDependency(Rebindable = true)]
        private IModelInputVolumeControl InputVolume
        {
            get { return _inputVolumeStore; }
            set
            {
                _calculation = null;
                _result = null;
                // As with MECGain, the bound store must also implement IModelChangeNotifier or the
                // cast below throws.
                _inputVolumeStore = value;
                ((IModelChangeNotifier)_inputVolumeStore).ModelChanged += (sender, args) => { _result = null; ModelChanged?.Invoke(this, args); };
            }
        }

        /// <summary>
        /// The first access builds the calculation and registers its change handler, and later
        /// accesses reuse it. Clearing the field is needed because the decorator keeps the stores
        /// it was given at creation.
        /// </summary>
        private IModelCalculation Calculation => _calculation ?? (_calculation = CreateCalculation());

        public Spectrum ProcessTowardsEar(Spectrum input, MecoModelInputSource modelInputSource, ref IntermediateModelData intermediateModelData)
        {
            // Once a result exists it is returned unchanged until the model changes, whatever the
            // input or the source.
            if (_result != null)
                return _result;

            // Only the definition of the input is checked. Its levels are never used, because the
            // calculation always runs on the fixed maximum spectrum built below.
            if (input.Definition != SpectrumDefinition.Broadband24)
                throw new System.InvalidOperationException("Spectrum must be Broadband 24");
            // For example, this gives 24 tones, each at 110.0, on the Broadband24 definition.
            Spectrum maximumInput = new Spectrum(Enumerable.Repeat(MAX_INPUT_LEVEL[0], numberOfChannels), SpectrumDefinition.Broadband24);
            // Each tone is processed independently and the source is passed on. The ref
            // intermediateModelData is neither passed on nor changed.
            Spectrum unstabilized = new Spectrum(Calculation.ProcessTonesIndependentlyTowardsEar(maximumInput.Tones, modelInputSource), SpectrumDefinition.Broadband24);
            _result = unstabilized;
            return _result;
        }

        public DigitalInstrumentValues GetCurrentModelInputs()
        {
            // Reading Calculation here builds the sub-model if it does not yet exist, so a call to
            // this method can also register the change handler.
            DigitalInstrumentValues inputs = new DigitalInstrumentValues();
            IModelCalculation calc = Calculation;
            inputs.AddRange(calc.GetCurrentModelInputs());
            return inputs;
        }

        /// <summary>
        /// Both MECGain and InputVolume must be bound first, since the decorator constructor reads
        /// wrapped.MecoPresets at once. A single decorator instance serves as the meco, volume and
        /// equalizer input for both placeholders. The sub-model covers the stages from Level to
        /// OCLSpectrumSelect.
        /// </summary>
        private IModelCalculation CreateCalculation()
        {
            MECGainDecorator mec = new MECGainDecorator(MECGain, InputVolume, _constantSet);
            IModelCalculation calc = ExtendCompositeModelTransformationFourSegment.CreateModelWithMecoStandIn(
                _fullModel.SubModel(ModelStageType.Level, ModelStageType.OCLSpectrumSelect),
                _fullModel.GetStageByClass<MECGainStage>().CreatePlaceholder(mec, mec, mec, null),
                _fullModel.GetStageByClass<OCLChannelGainStage>().CreatePlaceholder(mec, null));
            ((IModelChangeNotifier)calc).ModelChanged += (sender, args) => { _result = null; ModelChanged?.Invoke(this, args); };
            return calc;
        }

        /// <summary>
        /// Passes kneepoint thresholds, gain limits and the table set through from the wrapped
        /// stores, and overrides the values described in the file summary. Its preset dictionaries
        /// are built once, in the constructor.
        /// </summary>
        protected class MECGainDecorator : IModelInputMeco, IModelChangeNotifier, IModelInputVolumeControl, IModelInputEqualizer
        {
            private readonly IModelInputMeco _wrappedMecoModelInput;
            private readonly IConstantSet _constantSet;
            private readonly IEnumerable<double> _minOCLThreshold;
            /// <summary>
            /// These static 24-element arrays are shared and returned directly by every preset
            /// wrapper.
            /// </summary>
            private static readonly double[] _zeros = Enumerable.Range(0, numberOfChannels).Select(i => 0.0).ToArray();
            private static readonly double[] _ones = Enumerable.Range(0, numberOfChannels).Select(i => 1.0).ToArray();
            private static readonly double[] _twenties = Enumerable.Range(0, numberOfChannels).Select(i => 20.0).ToArray();

            private IModelInputVolumeControl _wrappedVolumeModelInput;

            public int VolumeControlIndex
            {
                // This is recomputed from the constant set on every read; the wrapped volume
                // store's own index is not consulted. Setting it throws.
                get { return _constantSet.GetConstant<IVolumeControlGain>(ConstantTargets.RecipientCommon).ZeroPositionFor(VolumeControlGainTaperType.TypeUK); }
                set { throw new System.NotSupportedException(); }
            }

            public MECGainDecorator(IModelInputMeco wrapped, IModelInputVolumeControl wrappedInputVolume, IConstantSet constantSet)
            {
                _constantSet = constantSet;
                var oclMinThreshold = constantSet.GetConstant<IOCLThresholdDigitalMinimum>(ConstantTargets.RecipientCommon);
                _minOCLThreshold = oclMinThreshold.OCLThresholdMinValues;
                _wrappedMecoModelInput = wrapped;
                _wrappedVolumeModelInput = wrappedInputVolume;
                // One wrapper is made per wrapped preset, and the same wrapper object goes into
                // both dictionaries. If two presets share a ModelInputSource, ToDictionary throws
                // ArgumentException.
                var presets = wrapped.MecoPresets.Values.Select(mv => new MemorySpecificMECGainDecorator(this, mv)).ToArray();
                MecoPresets = presets.ToDictionary(v => v.ModelInputSource, v => (IModelInputMecoPreset)v);
                EqualizerPresets = presets.ToDictionary(v => v.ModelInputSource, v => (IModelInputEqualizerPreset)v);
            }

            public IReadOnlyDictionary<MecoModelInputSource, IModelInputMecoPreset> MecoPresets { get; }
            public IReadOnlyList<double> DirectionalGainLimit => _wrappedMecoModelInput.DirectionalGainLimit;
            public IReadOnlyList<double> FullOnGainShaping => _wrappedMecoModelInput.FullOnGainShaping;
            public int VolumeControlTableSet => _wrappedVolumeModelInput.VolumeControlTableSet;
            public IReadOnlyDictionary<MecoModelInputSource, IModelInputEqualizerPreset> EqualizerPresets { get; }

            /// <summary>
            /// Wraps one preset. Thresholds, limits and flags are read live from the wrapped
            /// preset, while gains, ratios, OCL thresholds and equalizer values are fixed.
            /// </summary>
            protected class MemorySpecificMECGainDecorator : IModelInputMecoPreset, IModelChangeNotifier, IHasPresetIndex, IModelInputEqualizerPreset
            {
                private readonly IModelInputMecoPreset _wrapped;
                private readonly MECGainDecorator _parent;

                public MemorySpecificMECGainDecorator(MECGainDecorator parent, IModelInputMecoPreset wrapped)
                {
                    _wrapped = wrapped;
                    _parent = parent;
                }

                public IReadOnlyList<double> ExpansionRatio => _ones;
                public IReadOnlyList<double> ThresholdKneepoint1 => _wrapped.ThresholdKneepoint1;
                public IReadOnlyList<double> GainAtThresholdKneepoint1 => _twenties;
                public IReadOnlyList<double> ThresholdKneepoint2 => _wrapped.ThresholdKneepoint2;
                public IReadOnlyList<double> GainAtThresholdKneepoint2 => _twenties;
                public IReadOnlyList<double> ThresholdKneepoint3 => _wrapped.ThresholdKneepoint3;
                public IReadOnlyList<double> GainAtThresholdKneepoint3 => _twenties;
                public IReadOnlyList<double> CompressionRatio3 => _ones;
                /// <summary>
                /// This is read through the parent, so every preset reports the same minimum
                /// thresholds whatever its own values.
                /// </summary>
                public IReadOnlyList<double> OCLThreshold => _parent._minOCLThreshold.AsReadOnlyList();
                public bool IsWideBandOclEnabled => _wrapped.IsWideBandOclEnabled;
                /// <summary>
                /// Equalizer slider gain is both switched off and reported as zeros for every
                /// channel; setting it throws.
                /// </summary>
                public bool ApplyEqualizerSliderGain => false;
                public IReadOnlyList<double> EqualizerSliderGain { get { return _zeros; } set { throw new System.NotSupportedException(); } }
                public ParameterIdentifier GainAtThresholdKneepoint1ParameterIdentifier => _wrapped.GainAtThresholdKneepoint1ParameterIdentifier;
                public IReadOnlyList<double> OclThresholdMaximumValue => _wrapped.OclThresholdMaximumValue;
                public IReadOnlyList<double> GainMaximumValue => _wrapped.GainMaximumValue;
                public IReadOnlyList<double> OclThresholdMaximumDigitalValues => _wrapped.OclThresholdMaximumDigitalValues;
                public double ThresholdQuantumValue => _wrapped.ThresholdQuantumValue;

                /// <summary>
                /// The wrapped preset must also implement IHasPresetIndex, or reading this throws
                /// InvalidCastException.
                /// </summary>
                public int PresetIndex => ((IHasPresetIndex)_wrapped).PresetIndex;
                public MecoModelInputSource ModelInputSource => _wrapped.ModelInputSource;

                public event System.EventHandler<ModelChangedEventArgs> ModelChanged;
            }

            public event System.EventHandler<ModelChangedEventArgs> ModelChanged;
        }

        public event System.EventHandler<ModelChangedEventArgs> ModelChanged;
    }
}
