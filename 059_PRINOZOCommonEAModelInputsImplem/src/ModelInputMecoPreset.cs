/*
 * Holds one MECO preset's per-channel compression settings, each stored as an array whose length
 * must equal the channel count fixed at construction. List setters reject a wrong length, copy the
 * input with ToArray and raise ModelChanged tagged with the source derived from the preset index,
 * which ModelInputMeco forwards to its own subscribers. Clone builds a preset with another index
 * from a subset of these settings. Setting a value raises the event even when it is unchanged,
 * except for IsWideBandOclEnabled.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using PRINOZO.Common.ComponentFramework;
using PRINOZO.Common.ComponentFramework.Data;
using PRINOZO.Common.EAModel;

namespace PRINOZO.Common.EAModel.Inputs.Implementation
{
    public class ModelInputMecoPreset : IModelInputMecoPreset, IModelChangeNotifier, IHasPresetIndex
    {
        /// <summary>
        /// Fixed at construction; every list setter checks against it and Clone passes it on, so a
        /// clone accepts the same lengths.
        /// </summary>
        private int _channelCount;
        private double[] _gtk1;
        private double[] _gtk2;
        private double[] _gtk3;
        private double[] _er;
        private double[] _tk1;
        private double[] _tk2;
        private double[] _tk3;
        private double[] _cr3;
        private double[] _oclThreshold;
        /// <summary>
        /// These three lists are not set by the constructor, so their getters return null until
        /// assigned.
        /// </summary>
        private IReadOnlyList<double> _oclThresholdMaximumValue;
        private IReadOnlyList<double> _gainMaximumValue;
        private IReadOnlyList<double> _oclThresholdMaximumDigitalValues;
        private bool _isWideBandOclEnabled;
        private double _thresholdQuantumValue;
        /// <summary>
        /// Stored as given, with no copy or check.
        /// </summary>
        private ParameterIdentifier _gainAtThresholdKneepoint1ParameterIdentifier;

        public event EventHandler<ModelChangedEventArgs> ModelChanged;

        /// <summary>
        /// Defaults go through the setters, so they pass the length check; no handler can be
        /// attached yet, so no event fires. With channelCount 3, ExpansionRatio and
        /// CompressionRatio3 become [1, 1, 1] and the kneepoint, gain and OCL lists [0, 0, 0].
        /// </summary>
        public ModelInputMecoPreset(int presetIndex, int channelCount)
        {
            _channelCount = channelCount;

            PresetIndex = presetIndex;
            // Computed once here; each setter derives the event's source from the same
            // PresetIndex.
            ModelInputSource = presetIndex.ToMecoModelInputSource();

            ExpansionRatio = Enumerable.Repeat(1d, _channelCount).ToArray();
            ThresholdKneepoint1 = new double[_channelCount];
            ThresholdKneepoint2 = new double[_channelCount];
            ThresholdKneepoint3 = new double[_channelCount];
            GainAtThresholdKneepoint1 = new double[_channelCount];
            GainAtThresholdKneepoint2 = new double[_channelCount];
            GainAtThresholdKneepoint3 = new double[_channelCount];
            CompressionRatio3 = Enumerable.Repeat(1d, _channelCount).ToArray();
            OCLThreshold = new double[_channelCount];
        }

        public int PresetIndex { get; }

        public MecoModelInputSource ModelInputSource { get; }

        public IReadOnlyList<double> GainAtThresholdKneepoint1
        {
            get => _gtk1;
            set
            {
                // Count() throws ArgumentNullException for null; with channelCount 3, a four-value
                // list throws and the previous array stays.
                if (value.Count() != _channelCount)
                {
                    throw new InvalidOperationException("Data length mismatch.");
                }
                // ToArray copies the input, so later changes to the caller's list do not reach the
                // preset.
                _gtk1 = value.ToArray();
                // No equality check: assigning identical values still raises the event.
                ModelChanged?.Invoke(this, new ModelChangedEventArgs(PresetIndex.ToMecoModelInputSource()));
            }
        }

        public IReadOnlyList<double> GainAtThresholdKneepoint2
        {
            get => _gtk2;
            set
            {
                if (value.Count() != _channelCount)
                {
                    throw new InvalidOperationException("Data length mismatch.");
                }
                _gtk2 = value.ToArray();
                ModelChanged?.Invoke(this, new ModelChangedEventArgs(PresetIndex.ToMecoModelInputSource()));
            }
        }

        public IReadOnlyList<double> GainAtThresholdKneepoint3
        {
            get => _gtk3;
            set
            {
                if (value.Count() != _channelCount)
                {
                    throw new InvalidOperationException("Data length mismatch.");
                }
                _gtk3 = value.ToArray();
                ModelChanged?.Invoke(this, new ModelChangedEventArgs(PresetIndex.ToMecoModelInputSource()));
            }
        }

        /// <summary>
        /// ExpansionRatio defaults to one per channel rather than zero, and uses the same length
        /// check, copy and notification.
        /// </summary>
        public IReadOnlyList<double> ExpansionRatio
        {
            get => _er;
            set
            {
                if (value.Count() != _channelCount)
                {
                    throw new InvalidOperationException("Data length mismatch.");
                }
                _er = value.ToArray();
                ModelChanged?.Invoke(this, new ModelChangedEventArgs(PresetIndex.ToMecoModelInputSource()));
            }
        }

        /// <summary>
        /// Kneepoint thresholds follow the same pattern: length check, ToArray copy, unconditional
        /// event.
        /// </summary>
        public IReadOnlyList<double> ThresholdKneepoint1
        {
            get => _tk1;
            set
            {
                if (value.Count() != _channelCount)
                {
                    throw new InvalidOperationException("Data length mismatch.");
                }
                _tk1 = value.ToArray();
                ModelChanged?.Invoke(this, new ModelChangedEventArgs(PresetIndex.ToMecoModelInputSource()));
            }
        }

        public IReadOnlyList<double> ThresholdKneepoint2
        {
            get => _tk2;
            set
            {
                if (value.Count() != _channelCount)
                {
                    throw new InvalidOperationException("Data length mismatch.");
                }
                _tk2 = value.ToArray();
                ModelChanged?.Invoke(this, new ModelChangedEventArgs(PresetIndex.ToMecoModelInputSource()));
            }
        }

        public IReadOnlyList<double> ThresholdKneepoint3
        {
            get => _tk3;
            set
            {
                if (value.Count() != _channelCount)
                {
                    throw new InvalidOperationException("Data length mismatch.");
                }
                _tk3 = value.ToArray();
                ModelChanged?.Invoke(this, new ModelChangedEventArgs(PresetIndex.ToMecoModelInputSource()));
            }
        }

        /// <summary>
        /// Like ExpansionRatio, CompressionRatio3 defaults to ones.
        /// </summary>
        public IReadOnlyList<double> CompressionRatio3
        {
            get => _cr3;
            set
            {
                if (value.Count() != _channelCount)
                {
                    throw new InvalidOperationException("Data length mismatch.");
                }
                _cr3 = value.ToArray();
                ModelChanged?.Invoke(this, new ModelChangedEventArgs(PresetIndex.ToMecoModelInputSource()));
            }
        }

        /// <summary>
        /// OCLThreshold starts as zeros and is copied by Clone, unlike the maximum-value lists
        /// below.
        /// </summary>
        public IReadOnlyList<double> OCLThreshold
        {
            get => _oclThreshold;
            set
            {
                if (value.Count() != _channelCount)
                {
                    throw new InvalidOperationException("Data length mismatch.");
                }
                _oclThreshold = value.ToArray();
                ModelChanged?.Invoke(this, new ModelChangedEventArgs(PresetIndex.ToMecoModelInputSource()));
            }
        }

        public IReadOnlyList<double> OclThresholdMaximumValue
        {
            get => _oclThresholdMaximumValue;
            set
            {
                // Same length rule as the constructor-initialized lists, although this list itself
                // starts null.
                if (value.Count() != _channelCount)
                {
                    throw new InvalidOperationException("Data length mismatch.");
                }

                _oclThresholdMaximumValue = value.ToArray();
                ModelChanged?.Invoke(this, new ModelChangedEventArgs(PresetIndex.ToMecoModelInputSource()));
            }
        }

        public IReadOnlyList<double> GainMaximumValue
        {
            get => _gainMaximumValue;
            set
            {
                if (value.Count() != _channelCount)
                {
                    throw new InvalidOperationException("Data length mismatch.");
                }

                _gainMaximumValue = value.ToArray();
                ModelChanged?.Invoke(this, new ModelChangedEventArgs(PresetIndex.ToMecoModelInputSource()));
            }
        }

        public IReadOnlyList<double> OclThresholdMaximumDigitalValues
        {
            get => _oclThresholdMaximumDigitalValues;
            set
            {
                // All three maximum-value setters copy with ToArray, so the getter returns a new
                // array, not the caller's list.
                if (value.Count() != _channelCount)
                {
                    throw new InvalidOperationException("Data length mismatch.");
                }

                _oclThresholdMaximumDigitalValues = value.ToArray();
                ModelChanged?.Invoke(this, new ModelChangedEventArgs(PresetIndex.ToMecoModelInputSource()));
            }
        }

        public bool IsWideBandOclEnabled
        {
            get => _isWideBandOclEnabled;
            set
            {
                // The only setter in this class that skips an unchanged value and raises nothing.
                if (_isWideBandOclEnabled == value)
                    return;
                _isWideBandOclEnabled = value;
                ModelChanged?.Invoke(this, new ModelChangedEventArgs(PresetIndex.ToMecoModelInputSource()));
            }
        }

        public double ThresholdQuantumValue
        {
            get => _thresholdQuantumValue;
            set
            {
                // Raises the event on every assignment, including the same value.
                _thresholdQuantumValue = value;
                ModelChanged?.Invoke(this, new ModelChangedEventArgs(PresetIndex.ToMecoModelInputSource()));
            }
        }

        public ParameterIdentifier GainAtThresholdKneepoint1ParameterIdentifier
        {
            get => _gainAtThresholdKneepoint1ParameterIdentifier;
            set
            {
                // Also raises on every assignment; this identifier is not carried over by Clone.
                _gainAtThresholdKneepoint1ParameterIdentifier = value;
                ModelChanged?.Invoke(this, new ModelChangedEventArgs(PresetIndex.ToMecoModelInputSource()));
            }
        }

        /// <summary>
        /// Creates a preset for newPresetIndex, so its ModelInputSource and event tags follow the
        /// new index, with the same channel count as this one.
        /// </summary>
        public ModelInputMecoPreset Clone(int newPresetIndex)
        {
            // Each initializer runs a setter, so the arrays are copied again and the clone shares
            // no array with this preset; the new object has no subscribers yet, so these
            // assignments raise nothing.
            ModelInputMecoPreset clone = new ModelInputMecoPreset(newPresetIndex, _channelCount)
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
            // Only the ten listed settings are copied; the three maximum-value lists stay null,
            // and ThresholdQuantumValue and GainAtThresholdKneepoint1ParameterIdentifier keep the
            // values a new preset has.
            return clone;
        }
    }
}
