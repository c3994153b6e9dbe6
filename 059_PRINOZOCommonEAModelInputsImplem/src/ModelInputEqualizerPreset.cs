/*
 * Holds one equalizer preset: its index, a flag and a per-channel slider gain list whose length
 * must equal the channel count given at construction. Both setters raise ModelChanged tagged with
 * the source derived from the preset index, which a containing equalizer forwards.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace PRINOZO.Common.EAModel.Inputs.Implementation
{
    public class ModelInputEqualizerPreset : IModelInputEqualizerPreset, IModelChangeNotifier
    {
        private int _presetIndex;
        private int _channelCount;
        private bool _applyEqualizerSliderGain;
        private IReadOnlyList<double> _equalizerSliderGain;

        public ModelInputEqualizerPreset(int presetIndex, int channelCount)
        {
            _presetIndex = presetIndex;
            _channelCount = channelCount;
        }

        public int PresetIndex => _presetIndex;

        public bool ApplyEqualizerSliderGain
        {
            get => _applyEqualizerSliderGain;
            // Raises ModelChanged, so toggling this alone triggers a recompute.
            set
            {
                _applyEqualizerSliderGain = value;
                ModelChanged?.Invoke(this, new ModelChangedEventArgs(_presetIndex.ToMecoModelInputSource()));
            }
        }

        public IReadOnlyList<double> EqualizerSliderGain
        {
            get => _equalizerSliderGain;
            set
            {
                // Count() throws ArgumentNullException for null; with a channel count of 8, a list
                // of 7 gains throws and the previous list stays.
                if (value.Count() != _channelCount)
                {
                    throw new InvalidOperationException("Data length mismatch.");
                }

                // Stores the caller's list without copying; the getter returns null until the
                // first assignment.
                _equalizerSliderGain = value;
                ModelChanged?.Invoke(this, new ModelChangedEventArgs(_presetIndex.ToMecoModelInputSource()));
            }
        }

        public event EventHandler<ModelChangedEventArgs> ModelChanged;
    }
}
