using PRINOZO.Common.EAModel;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;

namespace PRINOZO.Common.EAModel.Inputs.Implementation
{
    /// <summary>
    /// Model input for full on gain shaping and directional gain limit.
    /// This class also wraps the MECO preset input objects.
    /// </summary>
    public class ModelInputMecoFourSegment : IModelInputMecoFourSegment
    {
        /// <summary>
        /// Channel count.
        /// </summary>
        private readonly int _channelCount;

        /// <summary>
        /// Mutable presets list.
        /// </summary>
        private readonly List<ModelInputMecoPresetFourSegment> _mutablePresetsList;

        /// <summary>
        /// Full on gain shaping.
        /// </summary>
        private IReadOnlyList<double> _fullOnGainShapingOffset;

        /// <summary>
        /// Directional gain limit.
        /// </summary>
        private IReadOnlyList<double> _directionalGainLimit;

        /// <summary>
        /// Initializes a new instance of the <see cref="ModelInputMecoFourSegment"/> class.
        /// </summary>
        /// <param name="channelCount">Channel count.</param>
        /// <param name="mecoPresets">MECO presets.</param>
        private ModelInputMecoFourSegment(int channelCount, IEnumerable<ModelInputMecoPresetFourSegment> mecoPresets)
        {
            // Stored once here; both the FullOnGainShaping and DirectionalGainLimit setters check
            // list length against this count, so every list assigned later must have exactly this
            // many entries.
            _channelCount = channelCount;
            // The presets are copied into a private list, so a lazy sequence is enumerated only
            // once and MutablePresets and MecoPresets refer to the same preset objects.
            _mutablePresetsList = mecoPresets.ToList();
            var mecoPresetDictionary = new Dictionary<MecoModelInputSource, IModelInputMecoPresetFourSegment>();
            foreach (var mecoPreset in _mutablePresetsList)
            {
                // Dictionary.Add throws ArgumentException on a duplicate key, so two presets that
                // map to the same input source make construction fail instead of one silently
                // replacing the other.
                mecoPresetDictionary.Add(mecoPreset.ModelInputSource, mecoPreset);
                // Each preset's change event is forwarded through this object, so a listener
                // subscribed here also hears edits made to any single preset.
                mecoPreset.ModelChanged += this.AnyPreset_ModelChanged;
            }

            // The dictionary is built before it is published, so callers never see a partly filled
            // preset map.
            this.MecoPresets = mecoPresetDictionary;
        }

        /// <summary>
        /// Model has changed.
        /// </summary>
        public event EventHandler<ModelChangedEventArgs> ModelChanged;

        /// <summary>
        /// Opaque list of MECO presets.
        /// </summary>
        public IReadOnlyDictionary<MecoModelInputSource, IModelInputMecoPresetFourSegment> MecoPresets { get; }

        /// <summary>
        /// Gets the mutable presets.
        /// </summary>
        /// <value>The mutable presets.</value>
        public IReadOnlyList<ModelInputMecoPresetFourSegment> MutablePresets => _mutablePresetsList;

        /// <summary>
        /// Full on gain shaping.
        /// </summary>
        public IReadOnlyList<double> FullOnGainShaping
        {
            get { return _fullOnGainShapingOffset; }
            set
            {
                // A null value throws NullReferenceException here rather than an argument
                // exception; a length other than the channel count is rejected before any state
                // changes.
                if (value.Count != _channelCount)
                {
                    throw new InvalidOperationException(
                        string.Format(CultureInfo.InvariantCulture,
                            "Cannot set {0} on the Electrical Model because it requires {1} points but only {2} points were supplied.",
                            "FullOnGainShaping", _channelCount, value.Count));
                }

                // ReSharper disable once PossibleUnintentionalReferenceComparison
                if (_fullOnGainShapingOffset != value)
                {
                    // The comparison above is by reference, so assigning a new list with equal
                    // contents still raises the event, while reassigning the same list instance
                    // does not.
                    _fullOnGainShapingOffset = value;
                    // Changes to this model-wide setting are reported as coming from preset 0, so
                    // listeners treat it the same way as a change to the first preset.
                    this.ModelChanged?.Invoke(this,
                        new ModelChangedEventArgs(MecoModelInputSource.Memory1));
                }
            }
        }

        /// <summary>
        /// Directional gain limit.
        /// </summary>
        public IReadOnlyList<double> DirectionalGainLimit
        {
            get { return _directionalGainLimit; }
            set
            {
                // The same length rule as FullOnGainShaping; for example, with 4 channels a list
                // of 3 values throws and the old value is kept.
                if (value.Count != _channelCount)
                {
                    throw new InvalidOperationException(
                        string.Format(CultureInfo.InvariantCulture,
                            "Cannot set {0} on the Electrical Model because it requires {1} points but only {2} points were supplied.",
                            "DirectionalGainLimit", _channelCount, value.Count));
                }

                // ReSharper disable once PossibleUnintentionalReferenceComparison
                if (_directionalGainLimit != value)
                {
                    // The list is stored by reference, not copied, so a caller who mutates the
                    // underlying collection afterwards changes this model without raising any
                    // event.
                    _directionalGainLimit = value;
                    this.ModelChanged?.Invoke(this,
                        new ModelChangedEventArgs(MecoModelInputSource.Memory1));
                }
            }
        }

        /// <summary>
        /// Create model using list of preset indices.
        /// </summary>
        /// <param name="channelCount">Channel count.</param>
        /// <param name="presetIndices">Preset indices, not necessarily sorted.</param>
        /// <returns>MECO four segment model input object.</returns>
        public static ModelInputMecoFourSegment FromPresetIndices(int channelCount, IEnumerable<int> presetIndices)
        {
            // Every preset gets the same channel count as the model. Duplicate indices reach the
            // constructor and are rejected there if they map to the same input source.
            var mecoPresets = presetIndices.Select(presetIndex => new ModelInputMecoPresetFourSegment(presetIndex, channelCount))
                .ToList();

            return new ModelInputMecoFourSegment(channelCount, mecoPresets);
        }

        /// <summary>
        /// Create model using preset count.
        /// All indices monotonically increasing.
        /// </summary>
        /// <param name="channelCount">Channel count.</param>
        /// <param name="presetCount">Preset count.</param>
        /// <returns>MECO four segment model input object.</returns>
        public static ModelInputMecoFourSegment FromPresetCount(int channelCount, int presetCount)
        {
            // For example, a preset count of 3 produces indices 0, 1 and 2. A count of 0 gives a
            // model with no presets, and a negative count makes Enumerable.Range throw.
            return FromPresetIndices(channelCount, Enumerable.Range(0, presetCount));
        }

        /// <summary>
        /// Any preset classed changed.
        /// </summary>
        /// <param name="sender">Sender object.</param>
        /// <param name="e">Argument.</param>
        private void AnyPreset_ModelChanged(object sender, ModelChangedEventArgs e)
        {
            // The sender is replaced with this object, but the event arguments are passed through
            // unchanged, so listeners can still tell which preset changed.
            this.ModelChanged?.Invoke(this, e);
        }
    }
}
