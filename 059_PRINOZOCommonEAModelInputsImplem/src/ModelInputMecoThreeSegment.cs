/*
 * Holds the three-segment compression inputs: a fixed array of per-preset objects plus four
 * per-channel calibration and limit lists kept on this object rather than on any preset. The
 * constructor creates one preset per index and subscribes to each, so a preset edit is re-raised
 * from here with the preset's own event arguments and this object as sender. The four list setters
 * check the length against the channel count, keep the given list reference, and raise
 * ModelChanged tagged Memory1 on every assignment. Listeners therefore get one event stream for
 * both shared and per-preset changes.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;

using PRINOZO.Common.EAModel;

namespace PRINOZO.Common.EAModel.Inputs.Implementation
{
    /// <summary>
    /// Settings used to control the Multichannel Compression.
    /// </summary>
    public class ModelInputMecoThreeSegment : IModelInputMecoThreeSegment
    {
        /// <summary>
        /// Number of channels.
        /// </summary>
        private int _channelCount;

        /// <summary>
        /// Insertion Gain Correction
        /// </summary>
        private IReadOnlyList<double> _calInsertionGainCorrection;

        /// <summary>
        /// Manual Cal Gain Adjust
        /// </summary>
        private IReadOnlyList<double> _calManualCalGainAdjustment;

        /// <summary>
        /// Receiver Linearity
        /// </summary>
        private IReadOnlyList<double> _calReceiverLinearity;

        /// <summary>
        /// Memory presets
        /// Refer as 0, 1, 2, 3
        /// </summary>
        private readonly ModelInputMecoPresetThreeSegment[] _memoryPresetsCasted;

        /// <summary>
        /// Output Comfort Limit threshold offset.
        /// </summary>
        private IReadOnlyList<double> _oclThresholdOffset;

        /// <summary>
        /// Initializes a new instance of the <see cref="ModelInputMecoThreeSegment"/> class.
        /// </summary>
        /// <param name="channelCount">Channel count.</param>
        /// <param name="presetCount">Preset count.</param>
        public ModelInputMecoThreeSegment(int channelCount, int presetCount)
        {
            this._channelCount = channelCount;
            // The preset array is sized once and never replaced; a presetCount of zero leaves it
            // empty, and a negative one makes array creation throw an OverflowException.
            this._memoryPresetsCasted = new ModelInputMecoPresetThreeSegment[presetCount];
            for (var presetIndex = 0; presetIndex < presetCount; presetIndex++)
            {
                // Array position equals the preset's own index, so MecoPresets[i].PresetIndex is
                // i.
                this._memoryPresetsCasted[presetIndex] = new ModelInputMecoPresetThreeSegment(presetIndex, channelCount);
                // Subscribing here means every later change on any preset reaches this object's
                // listeners through AnyPreset_ModelChanged.
                this._memoryPresetsCasted[presetIndex].ModelChanged += this.AnyPreset_ModelChanged;
            }

            // These assignments go through the setters, so the zero-filled arrays must and do
            // match channelCount; ModelChanged fires but no handler can be attached before the
            // constructor returns.
            this.CalInsertionGainCorrection = new double[this._channelCount];
            this.CalManualCalGainAdjustment = new double[this._channelCount];
            this.CalReceiverLinearity = new double[this._channelCount];

            // Init memory preset OCL
            this.OCLThresholdOffset = new double[this._channelCount];
        }

        /// <summary>
        /// Model has changed.
        /// </summary>
        public event EventHandler<ModelChangedEventArgs> ModelChanged;

        /// <summary>
        /// Insertion Gain Correction
        /// </summary>
        public IReadOnlyList<double> CalInsertionGainCorrection
        {
            get => this._calInsertionGainCorrection;
            set
            {
                // Uses the list's Count, so with a channelCount of 4 a three-element list throws
                // with 4 and 3 in the message and the old value stays in place.
                if (value.Count != this._channelCount)
                {
                    throw new InvalidOperationException(
                        string.Format(CultureInfo.InvariantCulture,
                            "Cannot set {0} on the Electrical Model because it requires {1} points but only {2} points were supplied.",
                            nameof(this.CalInsertionGainCorrection), this._channelCount, value.Count));
                }

                // The caller's list is stored as is, not copied, so later edits to a mutable list
                // passed in are seen without a ModelChanged event.
                this._calInsertionGainCorrection = value;
                // The tag is fixed at Memory1 for this shared value, and there is no equality
                // check, so reassigning the same list still raises the event.
                this.ModelChanged?.Invoke(this,
                    new ModelChangedEventArgs(MecoModelInputSource.Memory1));
            }
        }

        /// <summary>
        /// Manual Cal Gain Adjust
        /// </summary>
        public IReadOnlyList<double> CalManualCalGainAdjustment
        {
            get => this._calManualCalGainAdjustment;
            set
            {
                if (value.Count != this._channelCount)
                {
                    throw new InvalidOperationException(
                        string.Format(CultureInfo.InvariantCulture,
                            "Cannot set {0} on the Electrical Model because it requires {1} points but only {2} points were supplied.",
                            nameof(this.CalManualCalGainAdjustment), this._channelCount, value.Count));
                }

                this._calManualCalGainAdjustment = value;
                this.ModelChanged?.Invoke(this,
                    new ModelChangedEventArgs(MecoModelInputSource.Memory1));
            }
        }

        /// <summary>
        /// Receiver Linearity
        /// </summary>
        public IReadOnlyList<double> CalReceiverLinearity
        {
            get => this._calReceiverLinearity;
            set
            {
                if (value.Count != this._channelCount)
                {
                    throw new InvalidOperationException(
                        string.Format(CultureInfo.InvariantCulture,
                            "Cannot set {0} on the Electrical Model because it requires {1} points but only {2} points were supplied.",
                            nameof(this.CalReceiverLinearity), this._channelCount, value.Count));
                }

                this._calReceiverLinearity = value;
                this.ModelChanged?.Invoke(this,
                    new ModelChangedEventArgs(MecoModelInputSource.Memory1));
            }
        }

        /// <summary>
        /// Preset memory references.
        /// </summary>
        public IReadOnlyList<IModelInputMecoPresetThreeSegment> MecoPresets => this._memoryPresetsCasted;

        /// <summary>
        /// Casted memory presets.
        /// </summary>
        public IReadOnlyList<ModelInputMecoPresetThreeSegment> MemoryPresetsCasted => this._memoryPresetsCasted;

        /// <summary>
        /// Output Comfort Limit threshold offset.
        /// </summary>
        public IReadOnlyList<double> OCLThresholdOffset
        {
            // Sits beside each preset's own OCLThreshold array; this class only stores the offset
            // and does not combine the two.
            get => this._oclThresholdOffset;
            set
            {
                if (value.Count != this._channelCount)
                {
                    throw new InvalidOperationException(
                        string.Format(CultureInfo.InvariantCulture,
                            "Cannot set {0} on the Electrical Model because it requires {1} points but only {2} points were supplied.",
                            nameof(this.OCLThresholdOffset), this._channelCount, value.Count));
                }

                this._oclThresholdOffset = value;
                this.ModelChanged?.Invoke(this,
                    new ModelChangedEventArgs(MecoModelInputSource.Memory1));
            }
        }

        /// <summary>
        /// Any preset changed.
        /// </summary>
        /// <param name="sender">Sender object.</param>
        /// <param name="e">Argument.</param>
        private void AnyPreset_ModelChanged(object sender, ModelChangedEventArgs e)
        {
            // Sender becomes this object, but the preset's arguments pass through unchanged, so
            // handlers learn which preset changed from e, not from sender.
            this.ModelChanged?.Invoke(this, e);
        }
    }
}
