using System;
using System.Collections.Generic;
using System.Linq;

using PRINOZO.Common.ComponentFramework;
using PRINOZO.Common.ComponentFramework.Data;
using PRINOZO.Common.EAModel;

namespace PRINOZO.Common.EAModel.Inputs.Implementation
{
    /// <summary>
    /// Settings used to control the preset Multichannel compression system.
    /// </summary>
    public class ModelInputMecoPresetFourSegment : IModelInputMecoPresetFourSegment, IHasPresetIndex
    {
        /// <summary>
        /// Number of channels.
        /// </summary>
        private int _channelCount;

        /// <summary>
        /// Backing store for Gain At Threshold Knee-point 1.
        /// Wide dynamic range gain.
        /// The Gain will be delivered to a signal at threshold KP1.
        /// </summary>
        private double[] _gtk1;

        /// <summary>
        /// Backing store for Gain At Threshold Knee-point 2.
        /// Wide dynamic range gain.
        /// This is the gain at the threshold knee-point 2.
        /// </summary>
        private double[] _gtk2;

        /// <summary>
        /// Backing store for Gain At Threshold Knee-point 3.
        /// Wide dynamic range gain.
        /// This is the gain at the threshold knee-point 3.
        /// </summary>
        private double[] _gtk3;

        /// <summary>
        /// Backing store for Expansion Ratio.
        /// Wide dynamic range Expanded ratio.
        /// Expanded ratio trades linear amplification for inaudible low-level noise. 
        /// It offers reduced “breathing” as speech ceases that is typically associated with AGC.
        /// </summary>
        private double[] _er;

        /// <summary>
        /// Backing store for Threshold Knee-point 1.
        /// Wide dynamic range threshold.
        /// Below this level, expansion is applied to signals.
        /// </summary>
        private double[] _tk1;

        /// <summary>
        /// Backing store for Threshold Knee-point 2.
        /// Wide dynamic range threshold.
        /// This is the linear region threshold.
        /// </summary>
        private double[] _tk2;

        /// <summary>
        /// Backing store for Threshold Knee-point 3.
        /// Wide dynamic range threshold.
        /// Where compression begins.
        /// </summary>
        private double[] _tk3;

        /// <summary>
        /// Backing store for Compression Ratio 3.
        /// Wide dynamic range compression ratio.
        /// WDRC preset three compression in dB ratio at HL. This prevents loud signals from exceeding output limits (WDRC) by 
        /// reducing the amount of increase that would otherwise occur for progressively louder signals. It offers improved speech 
        /// audibility, can be quiet in the 
        /// presence of competing noise, with high spatial and temporal speech energy fluctuations.
        /// </summary>
        private double[] _cr3;

        /// <summary>
        /// Backing store for Output Comfort Limit (OCL) Threshold.
        /// Overall Output Limit level.
        /// Prevents output from exceeding safety limits, expressed as absolute dB SPL level or re:HL.
        /// </summary>
        private double[] _oclThreshold;

        /// <summary>
        /// Backing store for Output Comfort Limit (OCL) Maximum Value.
        /// Wide dynamic range Output Comfort Limit (OCL) threshold.
        /// Digitized values for the comfortable listening must not exceed the value of the overall output limit.
        /// </summary>
        private IReadOnlyList<double> _oclThresholdMaximumValue;

        /// <summary>
        /// Backing store for Gain Maximum Value.
        /// </summary>
        private IReadOnlyList<double> _gainMaximumValue;

        /// <summary>
        /// Backing store for OCL threshold maximum digital values.
        /// </summary>
        private IReadOnlyList<double> _oclThresholdMaximumDigitalValues;

        /// <summary>
        /// Backing store for whether Wide Band OCL is enabled.
        /// </summary>
        private bool _isWideBandOclEnabled;

        /// <summary>
        /// Backing store for whether the input is for soft gain response.
        /// </summary>
        private bool _inputIsForSoftGainResponse;

        /// <summary>
        /// Threshold quantum value.
        /// </summary>
        private double _thresholdQuantumValue;

        /// <summary>
        /// GainAtThresholdKneepoint1 parameter identifier
        /// </summary>
        private ParameterIdentifier _gainAtThresholdKneepoint1ParameterIdentifier;

        /// <summary>
        /// Initializes a new instance of the <see cref="ModelInputMecoPresetFourSegment"/> class.
        /// </summary>
        /// <param name="presetIndex">Preset index.</param>
        /// <param name="channelCount">Channel count.</param>
        public ModelInputMecoPresetFourSegment(int presetIndex, int channelCount)
        {
            this._channelCount = channelCount;

            this.PresetIndex = presetIndex;
            // The input source is worked out once from the index, and it becomes this preset's key
            // in the four-segment model's dictionary.
            this.ModelInputSource = presetIndex.ToMecoModelInputSource();

            // for nonlinear file and it creates for wide band MECO some initial data
            // it avoids a lot of null checks
            // Init memory preset Gain
            this.ExpansionRatio = Enumerable.Repeat(1.0, this._channelCount).ToArray();

            // Init memory preset TK
            this.ThresholdKneepoint1 = new double[this._channelCount];
            // Zero-filled arrays are used so that readers can index every channel straight after
            // construction without null checks.
            this.ThresholdKneepoint2 = new double[this._channelCount];
            this.ThresholdKneepoint3 = new double[this._channelCount];

            // Init memory preset GTK
            this.GainAtThresholdKneepoint1 = new double[this._channelCount];
            // Each assignment goes through its property setter, which raises ModelChanged. Nothing
            // is subscribed yet during construction, so no event actually reaches a listener.
            this.GainAtThresholdKneepoint2 = new double[this._channelCount];
            this.GainAtThresholdKneepoint3 = new double[this._channelCount];

            // Init memory preset CR3
            this.CompressionRatio3 = Enumerable.Repeat(1.0, this._channelCount).ToArray();

            // Init memory preset OCL
            this.OCLThreshold = new double[this._channelCount];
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
        /// Preset memory references.
        /// </summary>
        public MecoModelInputSource ModelInputSource { get; }

        /// <summary>
        /// Wide dynamic range gain at threshold kneepoint 1.
        /// Corresponds to GainRatio1.
        /// </summary>
        public IReadOnlyList<double> GainAtThresholdKneepoint1
        {
            get => this._gtk1;
            set
            {
                // Count() walks the whole sequence when the value is not a collection, and it
                // throws if value is null. A length mismatch is rejected before the stored array
                // is replaced.
                if (value.Count() != this._channelCount)
                {
                    throw new InvalidOperationException("Data length mismatch.");
                }

                // ToArray takes a snapshot of the values, so a later change to the caller's list
                // does not reach this preset. The change event fires on every set, even if the
                // values are the same.
                this._gtk1 = value.ToArray();
                // The event carries the source worked out from PresetIndex, which matches the
                // ModelInputSource set in the constructor.
                this.ModelChanged?.Invoke(this, new ModelChangedEventArgs(this.PresetIndex.ToMecoModelInputSource()));
            }
        }

        /// <summary>
        /// Wide dynamic range gain at threshold kneepoint 2.
        /// </summary>
        public IReadOnlyList<double> GainAtThresholdKneepoint2
        {
            get => this._gtk2;
            set
            {
                if (value.Count() != this._channelCount)
                {
                    throw new InvalidOperationException("Data length mismatch.");
                }

                this._gtk2 = value.ToArray();
                this.ModelChanged?.Invoke(this, new ModelChangedEventArgs(this.PresetIndex.ToMecoModelInputSource()));
            }
        }

        /// <summary>
        /// Wide dynamic range gain at threshold kneepoint 3.
        /// </summary>
        public IReadOnlyList<double> GainAtThresholdKneepoint3
        {
            get => this._gtk3;
            set
            {
                if (value.Count() != this._channelCount)
                {
                    throw new InvalidOperationException("Data length mismatch.");
                }

                this._gtk3 = value.ToArray();
                this.ModelChanged?.Invoke(this, new ModelChangedEventArgs(this.PresetIndex.ToMecoModelInputSource()));
            }
        }

        /// <summary>
        /// Wide dynamic range expanded ratio.
        /// </summary>
        public IReadOnlyList<double> ExpansionRatio
        {
            // The default expansion ratio is 1.0 in every channel, not 0, which is the neutral
            // setting for a ratio.
            get => this._er;
            set
            {
                if (value.Count() != this._channelCount)
                {
                    throw new InvalidOperationException("Data length mismatch.");
                }

                this._er = value.ToArray();
                this.ModelChanged?.Invoke(this, new ModelChangedEventArgs(this.PresetIndex.ToMecoModelInputSource()));
            }
        }

        /// <summary>
        /// Wide dynamic range threshold at kneepoint 1.
        /// Measured in dB above hearing level.
        /// </summary>
        public IReadOnlyList<double> ThresholdKneepoint1
        {
            get => this._tk1;
            set
            {
                if (value.Count() != this._channelCount)
                {
                    throw new InvalidOperationException("Data length mismatch.");
                }

                this._tk1 = value.ToArray();
                this.ModelChanged?.Invoke(this, new ModelChangedEventArgs(this.PresetIndex.ToMecoModelInputSource()));
            }
        }

        /// <summary>
        /// Wide dynamic range threshold at kneepoint 2.
        /// Measured in dB above hearing level.
        /// </summary>
        public IReadOnlyList<double> ThresholdKneepoint2
        {
            get => this._tk2;
            set
            {
                if (value.Count() != this._channelCount)
                {
                    throw new InvalidOperationException("Data length mismatch.");
                }

                this._tk2 = value.ToArray();
                this.ModelChanged?.Invoke(this, new ModelChangedEventArgs(this.PresetIndex.ToMecoModelInputSource()));
            }
        }

        /// <summary>
        /// Wide dynamic range threshold at kneepoint 3.
        /// Measured in dB above hearing level.
        /// </summary>
        public IReadOnlyList<double> ThresholdKneepoint3
        {
            get => this._tk3;
            set
            {
                if (value.Count() != this._channelCount)
                {
                    throw new InvalidOperationException("Data length mismatch.");
                }

                this._tk3 = value.ToArray();
                this.ModelChanged?.Invoke(this, new ModelChangedEventArgs(this.PresetIndex.ToMecoModelInputSource()));
            }
        }

        /// <summary>
        /// Wide dynamic range compression ratio at preset 3.
        /// </summary>
        public IReadOnlyList<double> CompressionRatio3
        {
            get => this._cr3;
            set
            {
                if (value.Count() != this._channelCount)
                {
                    throw new InvalidOperationException("Data length mismatch.");
                }

                this._cr3 = value.ToArray();
                this.ModelChanged?.Invoke(this, new ModelChangedEventArgs(this.PresetIndex.ToMecoModelInputSource()));
            }
        }
 
        /// <summary>
        /// Output comfort limit threshold.
        /// Overall output limit level.
        /// Prevents output from exceeding safety limits, expressed as absolute dB SPL level or re:HL.
        /// </summary>
        public IReadOnlyList<double> OCLThreshold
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

        /// <summary>
        /// Output comfort limit maximum value.
        /// Wide dynamic range output comfort limit (OCL) threshold.
        /// Digitized values for the comfortable listening must not exceed the value of the overall output limit.
        /// </summary>
        public IReadOnlyList<double> OclThresholdMaximumValue
        {
            // This property, GainMaximumValue and OclThresholdMaximumDigitalValues are not set by
            // the constructor, so they return null until they are assigned.
            get => this._oclThresholdMaximumValue;
            set
            {
                if (value.Count() != this._channelCount)
                {
                    throw new InvalidOperationException("Data length mismatch.");
                }

                this._oclThresholdMaximumValue = value.ToArray();
                this.ModelChanged?.Invoke(this, new ModelChangedEventArgs(this.PresetIndex.ToMecoModelInputSource()));
            }
        }

        /// <summary>
        /// Gain maximum value.
        /// </summary>
        public IReadOnlyList<double> GainMaximumValue
        {
            get => this._gainMaximumValue;
            set
            {
                if (value.Count() != this._channelCount)
                {
                    throw new InvalidOperationException("Data length mismatch.");
                }

                this._gainMaximumValue = value.ToArray();
                this.ModelChanged?.Invoke(this, new ModelChangedEventArgs(this.PresetIndex.ToMecoModelInputSource()));
            }
        }

        /// <summary>
        /// Max digital values for a channel.
        /// </summary>
        public IReadOnlyList<double> OclThresholdMaximumDigitalValues
        {
            get => this._oclThresholdMaximumDigitalValues;
            set
            {
                if (value.Count() != this._channelCount)
                {
                    throw new InvalidOperationException("Data length mismatch.");
                }

                this._oclThresholdMaximumDigitalValues = value.ToArray();
                this.ModelChanged?.Invoke(this, new ModelChangedEventArgs(this.PresetIndex.ToMecoModelInputSource()));
            }
        }

        /// <summary>
        /// Used to enable/disable Wide Band OCL.
        /// </summary>
        public bool IsWideBandOclEnabled
        {
            get => this._isWideBandOclEnabled;
            set
            {
                // The boolean setters raise the event only when the value actually changes, unlike
                // the list setters, which raise it on every assignment.
                if (this._isWideBandOclEnabled != value)
                {
                    this._isWideBandOclEnabled = value;
                    this.ModelChanged?.Invoke(this, new ModelChangedEventArgs(this.PresetIndex.ToMecoModelInputSource()));
                }
            }
        }

        /// <summary>
        /// Flag indicating that this input is for WDSoftGain response.
        /// </summary>
        public bool InputIsForSoftGainResponse
        {
            get => this._inputIsForSoftGainResponse;
            set
            {
                if (this._inputIsForSoftGainResponse != value)
                {
                    this._inputIsForSoftGainResponse = value;
                    this.ModelChanged?.Invoke(this, new ModelChangedEventArgs(this.PresetIndex.ToMecoModelInputSource()));
                }
            }
        }

        /// <summary>
        /// Threshold quantum value.
        /// </summary>
        public double ThresholdQuantumValue
        {
            get => this._thresholdQuantumValue;
            set
            {
                // There is no equality check here, so setting the same value again still notifies
                // listeners and may cause dependent calculations to refresh.
                this._thresholdQuantumValue = value;
                this.ModelChanged?.Invoke(this, new ModelChangedEventArgs(this.PresetIndex.ToMecoModelInputSource()));
            }
        }

        /// <summary>
        /// GainAtThresholdKneepoint1 parameter identifier
        /// </summary>
        public ParameterIdentifier GainAtThresholdKneepoint1ParameterIdentifier
        {
            get => this._gainAtThresholdKneepoint1ParameterIdentifier;
            set
            {
                this._gainAtThresholdKneepoint1ParameterIdentifier = value;
                ModelChanged?.Invoke(this, new ModelChangedEventArgs(this.PresetIndex.ToMecoModelInputSource()));
            }
        }

        /// <summary>
        /// Clone.
        /// Don't change versioning parameters.
        /// </summary>
        /// <param name="newPresetIndex">New preset index for cloned object.</param>
        /// <returns>Cloned object.</returns>
        public ModelInputMecoPresetFourSegment Clone(int newPresetIndex)
        {
            // The clone copies only the flag and the core threshold, gain, ratio and OCL lists.
            // The maximum values, soft-gain flag, quantum value and parameter identifier keep
            // their defaults.
            ModelInputMecoPresetFourSegment v = new ModelInputMecoPresetFourSegment(newPresetIndex, this._channelCount)
            {
                IsWideBandOclEnabled = this.IsWideBandOclEnabled, 
                ThresholdKneepoint1 = this.ThresholdKneepoint1,
                ThresholdKneepoint2 = this.ThresholdKneepoint2,
                ThresholdKneepoint3 = this.ThresholdKneepoint3,
                GainAtThresholdKneepoint1 = this.GainAtThresholdKneepoint1,
                GainAtThresholdKneepoint2 = this.GainAtThresholdKneepoint2,
                GainAtThresholdKneepoint3 = this.GainAtThresholdKneepoint3,
                ExpansionRatio = this.ExpansionRatio,
                CompressionRatio3 = this.CompressionRatio3,
                OCLThreshold = this.OCLThreshold
            };

            // Each copied list went through a setter's ToArray, so the clone owns separate arrays
            // and does not share storage with the source.
            return v;
        }
    }
}
