/*
 * Builds one MECO preset per index with a shared channel count, keys them by each preset's
 * ModelInputSource and re-raises any preset's ModelChanged as its own. It also holds two
 * per-channel lists, FullOnGainShaping and DirectionalGainLimit, whose setters require exactly one
 * value per channel and notify with Memory1. Instances come only from the static factories, so the
 * container and its presets share one channel count.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using PRINOZO.Common.EAModel;

namespace PRINOZO.Common.EAModel.Inputs.Implementation
{
    public class ModelInputMeco : IModelInputMeco, IModelChangeNotifier
    {
        private readonly int _channelCount;
        private readonly List<ModelInputMecoPreset> _mutablePresetsList;
        private IReadOnlyList<double> _fullOnGainShapingOffset;
        private IReadOnlyList<double> _directionalGainLimit;

        public event EventHandler<ModelChangedEventArgs> ModelChanged;

        private ModelInputMeco(int channelCount, IEnumerable<ModelInputMecoPreset> mecoPresets)
        {
            _channelCount = channelCount;
            _mutablePresetsList = mecoPresets.ToList();
            var peqs = new Dictionary<MecoModelInputSource, IModelInputMecoPreset>();
            foreach (var preset in _mutablePresetsList)
            {
                // A repeated index makes Dictionary.Add throw ArgumentException, so indices must
                // map to distinct sources.
                peqs.Add(preset.ModelInputSource, preset);
                preset.ModelChanged += AnyPreset_ModelChanged;
            }
            MecoPresets = peqs;
        }

        public static ModelInputMeco FromPresetIndices(int channelCount, IEnumerable<int> presetIndices)
        {
            var peqs = presetIndices.Select(presetIndex => new ModelInputMecoPreset(presetIndex, channelCount)).ToList();
            return new ModelInputMeco(channelCount, peqs);
        }

        public static ModelInputMeco FromPresetCount(int channelCount, int presetCount)
        {
            // A presetCount of 2 creates presets for indices 0 and 1.
            return ModelInputMeco.FromPresetIndices(channelCount, Enumerable.Range(0, presetCount));
        }

        private void AnyPreset_ModelChanged(object sender, ModelChangedEventArgs e)
        {
            // The preset's original arguments pass through, so the source tag still identifies the
            // preset, while the sender becomes this container.
            ModelChanged?.Invoke(this, e);
        }

        public IReadOnlyDictionary<MecoModelInputSource, IModelInputMecoPreset> MecoPresets { get; }

        public IReadOnlyList<ModelInputMecoPreset> MutablePresets => _mutablePresetsList;

        public IReadOnlyList<double> FullOnGainShaping
        {
            get => _fullOnGainShapingOffset;
            set
            {
                // The length check comes before the reference check, so a null value throws
                // NullReferenceException here; with 16 channels, a 12-point list throws and the
                // stored list is kept.
                if (value.Count != _channelCount)
                {
                    throw new InvalidOperationException(string.Format(CultureInfo.InvariantCulture, "Cannot set FullOnGainShaping on the Electrical Model because it requires {0} points but only {1} points were supplied.", _channelCount, value.Count));
                }
                // Reference comparison: the same list reassigned raises nothing, while a new list
                // with equal values raises ModelChanged.
                if (ReferenceEquals(_fullOnGainShapingOffset, value))
                    return;
                _fullOnGainShapingOffset = value;
                ModelChanged?.Invoke(this, new ModelChangedEventArgs(MecoModelInputSource.Memory1));
            }
        }

        public IReadOnlyList<double> DirectionalGainLimit
        {
            get => _directionalGainLimit;
            set
            {
                if (value.Count != _channelCount)
                {
                    throw new InvalidOperationException(string.Format(CultureInfo.InvariantCulture, "Cannot set DirectionalGainLimit on the Electrical Model because it requires {0} points but only {1} points were supplied.", _channelCount, value.Count));
                }
                if (ReferenceEquals(_directionalGainLimit, value))
                    return;
                _directionalGainLimit = value;
                ModelChanged?.Invoke(this, new ModelChangedEventArgs(MecoModelInputSource.Memory1));
            }
        }
    }
}
