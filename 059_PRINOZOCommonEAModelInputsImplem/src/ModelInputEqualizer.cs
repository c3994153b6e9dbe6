/*
 * Groups equalizer presets built from a list of preset indices, each with the same channel count,
 * and exposes them both keyed by model input source and as the concrete preset list. The container
 * subscribes to every preset and re-raises its ModelChanged as its own, so one subscription covers
 * all presets.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace PRINOZO.Common.EAModel.Inputs.Implementation
{
    public class ModelInputEqualizer : IModelInputEqualizer, IModelChangeNotifier
    {
        private readonly List<ModelInputEqualizerPreset> _mutablePresetsList;

        private ModelInputEqualizer(IEnumerable<ModelInputEqualizerPreset> presets)
        {
            _mutablePresetsList = presets.ToList();
            var eqs = new Dictionary<MecoModelInputSource, IModelInputEqualizerPreset>();
            foreach (var preset in _mutablePresetsList)
            {
                // Dictionary.Add throws ArgumentException on a repeated key, so two indices
                // mapping to the same source make construction fail.
                eqs.Add(preset.PresetIndex.ToMecoModelInputSource(), preset);
                preset.ModelChanged += AnyPreset_ModelChanged;
            }
            EqualizerPresets = eqs;
        }

        public IReadOnlyDictionary<MecoModelInputSource, IModelInputEqualizerPreset> EqualizerPresets { get; }

        public IReadOnlyList<ModelInputEqualizerPreset> MutablePresets => _mutablePresetsList;

        public event EventHandler<ModelChangedEventArgs> ModelChanged;

        public static ModelInputEqualizer FromPresetIndices(int channelCount, IEnumerable<int> presetIndices)
        {
            return new ModelInputEqualizer(presetIndices.Select(presetIndex => new ModelInputEqualizerPreset(presetIndex, channelCount)).ToList());
        }

        public static ModelInputEqualizer FromPresetCount(int channelCount, int presetCount)
        {
            // A presetCount of 3 gives preset indices 0, 1 and 2.
            return ModelInputEqualizer.FromPresetIndices(channelCount, Enumerable.Range(0, presetCount));
        }

        private void AnyPreset_ModelChanged(object sender, ModelChangedEventArgs e)
        {
            ModelChanged?.Invoke(this, e);
        }
    }
}
