/*
 * AddTone is the only way tones enter. Each call reads the frequency limits and the maximum count
 * from the provider given to the constructor and appends a Tone only if both checks pass, so
 * RawTones keeps the accepted tones in call order. Derived classes turn those tones into acoustic
 * value pairs through Tones. The timing properties are plain values.
 */
using System;
using System.Collections.Generic;
using PRINOZO.Common.ComponentFramework.Data;
using PRINOZO.Common.EAModel.Tones;

namespace PRINOZO.FCP.FirmwareServices.ToneGeneration
{
    /// <summary>
    /// The timing and the tones of a tone sequence; tones are checked against the device's limits
    /// when they are added.
    /// </summary>
    public abstract class ToneSequenceSpecification
    {
        private readonly IToneSequenceLimitProvider _toneSequenceLimitProvider;
        private readonly List<Tone> _rawTones = new List<Tone>();

        protected ToneSequenceSpecification(IToneSequenceLimitProvider toneSequenceLimitProvider)
        {
            _toneSequenceLimitProvider = toneSequenceLimitProvider ?? throw new ArgumentNullException(nameof(toneSequenceLimitProvider));
        }

        public double RampDurationInMS { get; set; }

        public double ToneDurationInMS { get; set; }

        public double InterStimulusIntervalInMS { get; set; }

        public int MinSequenceCount { get; set; }

        public bool Repeats { get; set; }

        /// <summary>
        /// The tones as added, in order.
        /// </summary>
        public IReadOnlyList<Tone> RawTones => _rawTones;

        public abstract IEnumerable<IAcousticValuePair<Tone>> Tones { get; }

        public void AddTone(int frequency, double level)
        {
            // Both limits are inclusive: with limits of 250 and 8000 Hz, 8000 is accepted and 8001
            // throws.
            if (frequency < _toneSequenceLimitProvider.LowerFrequencyLimit || frequency > _toneSequenceLimitProvider.UpperFrequencyLimit)
            {
                throw new ArgumentOutOfRangeException(nameof(frequency), frequency, FormattableString.Invariant(
                    $"Tone frequency must lie between {_toneSequenceLimitProvider.LowerFrequencyLimit} and {_toneSequenceLimitProvider.UpperFrequencyLimit} Hz."));
            }

            // The count is checked before adding, so with a maximum of 4 the fifth call throws and
            // the list stays at four tones.
            if (_rawTones.Count >= _toneSequenceLimitProvider.MaxToneCount)
            {
                throw new InvalidOperationException(FormattableString.Invariant(
                    $"A tone sequence holds at most {_toneSequenceLimitProvider.MaxToneCount} tones."));
            }

            _rawTones.Add(new Tone(frequency, level));
        }
    }
}
