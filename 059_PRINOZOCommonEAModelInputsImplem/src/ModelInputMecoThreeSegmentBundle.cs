/*
 * Holds a model's global per-channel calibration and offset lists together with a fixed array of
 * three-segment presets, and reports changes from any of them through one ModelChanged event. Each
 * constructor fills the preset array and subscribes the relay handler to every preset. It then
 * calls InitilizeOffsets, which sets each list to zeros of length channelCount and turns
 * PreventSaturation on. Every list setter demands exactly channelCount entries and raises
 * ModelChanged with the Global source after storing. Preset changes are relayed with the preset's
 * own event args.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;

using PRINOZO.Common.EAModel;

namespace PRINOZO.Common.EAModel.Inputs.Implementation
{
    public class ModelInputMecoThreeSegmentBundle : IModelInputSteadyStateGain, IModelInputMecoThreeSegment, IModelInputMicrophoneLinearity, IModelInputLimitToSystemSaturation
    {
        /// <summary>
        /// Its length is fixed at construction, and MecoPresets and MecoPresetsCasted both return
        /// this same array.
        /// </summary>
        private readonly ModelInputMecoPresetThreeSegment[] _mecoPresetsCasted;
        private bool _preventSaturation;
        /// <summary>
        /// Set once in the constructors; every list setter compares the incoming Count against it.
        /// </summary>
        private int _channelCount;
        private IReadOnlyList<Double> _calMicrophoneLinearity;
        private IReadOnlyList<Double> _oclThresholdOffset;
        private IReadOnlyList<Double> _acousticDamperShapingOffset;
        private IReadOnlyList<Double> _calInsertionGainCorrection;
        private IReadOnlyList<Double> _calManualCalGainAdjustment;
        private IReadOnlyList<Double> _calReceiverLinearity;

        public event EventHandler<ModelChangedEventArgs> ModelChanged;

        public ModelInputMecoThreeSegmentBundle(Int32 channelCount, Int32 presetCount)
        {
            _channelCount = channelCount;
            _mecoPresetsCasted = new ModelInputMecoPresetThreeSegment[presetCount];

            for (Int32 i = 0; i < presetCount; i++)
            {
                // Each preset gets its index and the bundle's channel count, so presetCount 4
                // yields presets 0 through 3.
                _mecoPresetsCasted[i] = new ModelInputMecoPresetThreeSegment(i, channelCount);

                // Without this subscription, edits inside a preset would not surface on the
                // bundle's ModelChanged.
                _mecoPresetsCasted[i].ModelChanged += AnyPreset_ModelChanged;
            }
            // Must follow the assignment of _channelCount, because the zero arrays are sized from
            // it. A channel count of 0 gives empty lists, and later only empty lists pass the
            // setters.
            InitilizeOffsets();
        }

        internal ModelInputMecoThreeSegmentBundle(Int32 channelCount, IEnumerable<ModelInputMecoPresetThreeSegment> mecoPresets)
        {
            _channelCount = channelCount;
            // ToArray snapshots the sequence, so later changes to the caller's collection do not
            // change which presets the bundle holds.
            _mecoPresetsCasted = mecoPresets.ToArray();
            for (Int32 i = 0; i < _mecoPresetsCasted.Length; i++)
            {
                _mecoPresetsCasted[i].ModelChanged += AnyPreset_ModelChanged;
            }
            InitilizeOffsets();
        }

        private void InitilizeOffsets()
        {
            // Fresh zero arrays satisfy the setters' length checks. No handler can be attached
            // while the constructor runs, so the events raised here reach nobody.
            AcousticDamperShapingOffset = new Double[_channelCount];
            CalInsertionGainCorrection = new Double[_channelCount];
            CalManualCalGainAdjustment = new Double[_channelCount];
            CalReceiverLinearity = new Double[_channelCount];
            OCLThresholdOffset = new Double[_channelCount];
            CalMicrophoneLinearity = new Double[_channelCount];
            // The field starts false, so this takes the change branch and leaves saturation
            // prevention on by default.
            PreventSaturation = true;
        }

        private void AnyPreset_ModelChanged(Object sender, ModelChangedEventArgs e)
        {
            // The sender becomes the bundle, while the args, including their source, pass through
            // unchanged.
            ModelChanged?.Invoke(this, e);
        }

        public IReadOnlyList<Double> AcousticDamperShapingOffset
        {
            get { return _acousticDamperShapingOffset; }
            set
            {
                // With 8 channels, a 7-value list is rejected and the previously stored list stays
                // in place. A null value fails here when Count is read.
                if (value.Count != _channelCount)
                {
                    throw new InvalidOperationException(String.Format(CultureInfo.InvariantCulture, "Cannot set AcousticDamperShapingOffset on the Electrical Model because it requires {0} points but only {1} points were supplied.", _channelCount, value.Count));
                }
                // The reference is stored as given. Assigning a list equal to the current one
                // still raises the event, unlike PreventSaturation.
                _acousticDamperShapingOffset = value;
                ModelChanged?.Invoke(this, new ModelChangedEventArgs(MecoModelInputSource.Global));
            }
        }

        public IReadOnlyList<Double> CalInsertionGainCorrection
        {
            get { return _calInsertionGainCorrection; }
            set
            {
                if (value.Count != _channelCount)
                {
                    throw new InvalidOperationException(String.Format(CultureInfo.InvariantCulture, "Cannot set CalInsertionGainCorrection on the Electrical Model because it requires {0} points but only {1} points were supplied.", _channelCount, value.Count));
                }
                _calInsertionGainCorrection = value;
                ModelChanged?.Invoke(this, new ModelChangedEventArgs(MecoModelInputSource.Global));
            }
        }

        public IReadOnlyList<Double> CalManualCalGainAdjustment
        {
            get { return _calManualCalGainAdjustment; }
            set
            {
                if (value.Count != _channelCount)
                {
                    throw new InvalidOperationException(String.Format(CultureInfo.InvariantCulture, "Cannot set CalManualCalGainAdjustment on the Electrical Model because it requires {0} points but only {1} points were supplied.", _channelCount, value.Count));
                }
                _calManualCalGainAdjustment = value;
                ModelChanged?.Invoke(this, new ModelChangedEventArgs(MecoModelInputSource.Global));
            }
        }

        public IReadOnlyList<Double> CalReceiverLinearity
        {
            get { return _calReceiverLinearity; }
            set
            {
                if (value.Count != _channelCount)
                {
                    throw new InvalidOperationException(String.Format(CultureInfo.InvariantCulture, "Cannot set CalReceiverLinearity on the Electrical Model because it requires {0} points but only {1} points were supplied.", _channelCount, value.Count));
                }
                _calReceiverLinearity = value;
                ModelChanged?.Invoke(this, new ModelChangedEventArgs(MecoModelInputSource.Global));
            }
        }

        public IReadOnlyList<IModelInputMecoPresetThreeSegment> MecoPresets { get { return _mecoPresetsCasted; } }

        /// <summary>
        /// Returns the same array as MecoPresets, typed to the concrete preset class.
        /// </summary>
        public IReadOnlyList<ModelInputMecoPresetThreeSegment> MecoPresetsCasted { get { return _mecoPresetsCasted; } }

        public IReadOnlyList<Double> OCLThresholdOffset
        {
            get { return _oclThresholdOffset; }
            set
            {
                if (value.Count != _channelCount)
                {
                    throw new InvalidOperationException(String.Format(CultureInfo.InvariantCulture, "Cannot set OCLThresholdOffset on the Electrical Model because it requires {0} points but only {1} points were supplied.", _channelCount, value.Count));
                }
                _oclThresholdOffset = value;
                ModelChanged?.Invoke(this, new ModelChangedEventArgs(MecoModelInputSource.Global));
            }
        }

        public IReadOnlyList<Double> CalMicrophoneLinearity
        {
            get { return _calMicrophoneLinearity; }
            set
            {
                if (value.Count != _channelCount)
                {
                    throw new InvalidOperationException(String.Format(CultureInfo.InvariantCulture, "Cannot set CalMicrophoneLinearity on the Electrical Model because it requires {0} points but only {1} points were supplied.", _channelCount, value.Count));
                }
                _calMicrophoneLinearity = value;
                ModelChanged?.Invoke(this, new ModelChangedEventArgs(MecoModelInputSource.Global));
            }
        }

        public Boolean PreventSaturation
        {
            get { return _preventSaturation; }
            set
            {
                // Only a real change raises ModelChanged, so assigning the current value is
                // silent.
                if (_preventSaturation != value)
                {
                    _preventSaturation = value;
                    ModelChanged?.Invoke(this, new ModelChangedEventArgs(MecoModelInputSource.Global));
                }
            }
        }

    }
}
