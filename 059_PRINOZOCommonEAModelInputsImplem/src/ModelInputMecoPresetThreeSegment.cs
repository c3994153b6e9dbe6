using System;
using System.Collections.Generic;
using System.Linq;

using PRINOZO.Common.EAModel;

namespace PRINOZO.Common.EAModel.Inputs.Implementation
{
    /// <summary>
    /// Settings used to control the preset Multichannel Compression.
    /// </summary>
    public class ModelInputMecoPresetThreeSegment : IModelInputMecoPresetThreeSegment
    {
        /// <summary>
        /// Number of channels.
        /// </summary>
        private int _channelCount;

        /// <summary>
        /// Expansion Threshold  aka RT1 (mV)
        /// </summary>
        private double[] _expansionThreshold;

        /// <summary>
        /// Gain at RT1
        /// </summary>
        private double[] _gainAtExpansionThreshold;

        /// <summary>
        /// Expansion Ratio.
        /// </summary>
        private double[] _expansionRatio;

        /// <summary>
        /// Compression Threshold
        /// </summary>
        private double[] _compressionThreshold;

        /// <summary>
        /// Gain at Compression Threshold
        /// </summary>
        private double[] _gainAtCompThreshold;

        /// <summary>
        /// Speech Compression Ratio
        /// </summary>
        private double[] _speechCompressionRatio;

        /// <summary>
        /// Output Comfort Limit threshold.
        /// </summary>
        private double[] _oclThreshold;

        /// <summary>
        /// Initializes a new instance of the <see cref="PRINOZO.Common.EAModel.Inputs.Implementation.ModelInputMecoPresetThreeSegment"/> class.
        /// </summary>
        /// <param name="presetIndex">Preset index</param>
        /// <param name="channelCount">Channel count.</param>
        public ModelInputMecoPresetThreeSegment(int presetIndex, int channelCount)
        {
            // The count must be set before the initial arrays are assigned below, because every
            // setter checks the array length against it.
            this._channelCount = channelCount;
            // A three-segment preset keeps only its index; its change events work out the input
            // source from that index each time they fire.
            this.PresetIndex = presetIndex;

            // Init memory preset thresholds and gains
            this.ExpansionThreshold = new double[this._channelCount];
            // Zero-filled arrays make every channel readable straight after construction instead
            // of leaving null gaps.
            this.GainAtExpansionThreshold = new double[this._channelCount];
            this.CompressionThreshold = new double[this._channelCount];
            this.GainAtCompThreshold = new double[this._channelCount];

            // Init memory preset OCL
            this.OCLThreshold = new double[this._channelCount];

            // Init memory preset ratios
            this.ExpansionRatio = Enumerable.Repeat(1.0, this._channelCount).ToArray();
            // Both ratios start at 1.0 per channel. Setting a ratio to zero is allowed, because no
            // range checks are made anywhere in this class.
            this.SpeechCompressionRatio = Enumerable.Repeat(1.0, this._channelCount).ToArray();
        }

        /// <summary>
        /// Model has changed.
        /// </summary>
        public event EventHandler<ModelChangedEventArgs> ModelChanged;

        /// <summary>
        /// Memory PresetRequestValues index.
        /// </summary>
        public int PresetIndex { get; }

        /// <summary>
        /// Expansion Threshold  aka RT1 (mV)
        /// </summary>
        public IEnumerable<double> ExpansionThreshold
        {
            get => this._expansionThreshold;
            set
            {
                // Count() throws on a null value, and any length other than the channel count is
                // rejected with the old values kept.
                if (value.Count() != this._channelCount)
                {
                    throw new InvalidOperationException("Data length mismatch.");
                }

                // The values are copied with ToArray, so the caller can reuse or change its
                // sequence without affecting this preset.
                this._expansionThreshold = value.ToArray();
                // The event is raised on every assignment, even if the new values equal the
                // current ones.
                this.ModelChanged?.Invoke(this, new ModelChangedEventArgs(this.PresetIndex.ToMecoModelInputSource()));
            }
        }

        /// <summary>
        /// Gain at RT1
        /// </summary>
        public IEnumerable<double> GainAtExpansionThreshold
        {
            get => this._gainAtExpansionThreshold;
            set
            {
                if (value.Count() != this._channelCount)
                {
                    throw new InvalidOperationException("Data length mismatch.");
                }

                this._gainAtExpansionThreshold = value.ToArray();
                this.ModelChanged?.Invoke(this, new ModelChangedEventArgs(this.PresetIndex.ToMecoModelInputSource()));
            }
        }

        /// <summary>
        /// Expansion Ratio.
        /// </summary>
        public IEnumerable<double> ExpansionRatio
        {
            get => this._expansionRatio;
            set
            {
                if (value.Count() != this._channelCount)
                {
                    throw new InvalidOperationException("Data length mismatch.");
                }

                this._expansionRatio = value.ToArray();
                this.ModelChanged?.Invoke(this, new ModelChangedEventArgs(this.PresetIndex.ToMecoModelInputSource()));
            }
        }

        /// <summary>
        /// Compression Threshold
        /// </summary>
        public IEnumerable<double> CompressionThreshold
        {
            get => this._compressionThreshold;
            set
            {
                if (value.Count() != this._channelCount)
                {
                    throw new InvalidOperationException("Data length mismatch.");
                }

                this._compressionThreshold = value.ToArray();
                this.ModelChanged?.Invoke(this, new ModelChangedEventArgs(this.PresetIndex.ToMecoModelInputSource()));
            }
        }

        /// <summary>
        /// Gain at Compression Threshold
        /// </summary>
        public IEnumerable<double> GainAtCompThreshold
        {
            get => this._gainAtCompThreshold;
            set
            {
                if (value.Count() != this._channelCount)
                {
                    throw new InvalidOperationException("Data length mismatch.");
                }

                this._gainAtCompThreshold = value.ToArray();
                this.ModelChanged?.Invoke(this, new ModelChangedEventArgs(this.PresetIndex.ToMecoModelInputSource()));
            }
        }

        /// <summary>
        /// Speech Compression Ratio
        /// </summary>
        public IEnumerable<double> SpeechCompressionRatio
        {
            get => this._speechCompressionRatio;
            set
            {
                if (value.Count() != this._channelCount)
                {
                    throw new InvalidOperationException("Data length mismatch.");
                }

                this._speechCompressionRatio = value.ToArray();
                this.ModelChanged?.Invoke(this, new ModelChangedEventArgs(this.PresetIndex.ToMecoModelInputSource()));
            }
        }

        /// <summary>
        /// Output Comfort Limit threshold (mV)
        /// </summary>
        public IEnumerable<double> OCLThreshold
        {
            get => this._oclThreshold;
            set
            {
                if (value.Count() != this._channelCount)
                {
                    throw new InvalidOperationException("Data length mismatch.");
                }

                this._oclThreshold = value.ToArray();
                this.ModelChanged?.Invoke(this, new ModelChangedEventArgs(this.PresetIndex.ToMecoModelInputSource()));
            }
        }
    }
}
