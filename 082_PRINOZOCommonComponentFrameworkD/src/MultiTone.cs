using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using PRINOZO.Common.Extensions.System;

namespace PRINOZO.Common.ComponentFramework.Data
{
    /// <summary>
    /// Represents a simultaneous Tone at multiple frequencies.
    ///
    /// In the implementation, all of the frequencies share the same level when accessed via the
    /// <see cref="Level"/> property.  The different tones can have different envelopes.  The envelope
    /// index refers to the zero-based index of the envelope that was previously added to an
    /// instrument value state.
    /// </summary>
    public class MultiTone : IEquatable<MultiTone>
    {
        /// <summary>
        /// Array of frequency values.  Do not modify this array after creation.
        /// </summary>
        public IReadOnlyList<double> Frequencies { get; private set; }

        /// <summary>
        /// Gets the level in dB SPL of all of the associated tones.
        /// </summary>
        /// <value>The level in dB SPL of the associated tones.</value>
        public double Level { get; private set; }

        /// <summary>
        /// Gets the index of the currently playing frequency.
        /// </summary>
        /// <value>The index of the currently playing frequency.</value>
        public int FrequencyIndex { get; private set; }

        /// <summary>
        /// Array of envelope index values, contains one entry per element in <see cref="Frequencies"/>.
        /// Do not modify this array after creation.
        /// </summary>
        public IReadOnlyList<int> EnvelopeIndexes { get; private set; }

        /// <summary>
        /// Initializes a new instance of the <see cref="MultiTone"/> class.
        /// </summary>
        /// <param name="frequencies">Array of frequency values.  Do not modify this array after creation..</param>
        /// <param name="level">Level in db SPL of all of the associated tones.</param>
        /// <param name="frequencyIndex">Index of the frequency that is currently playing.</param>
        public MultiTone(IReadOnlyList<double> frequencies, double level, int frequencyIndex)
        {
            // The list is stored by reference, not copied, which is why it must not be changed
            // after creation.
            Frequencies = frequencies;
            Level = level;
            FrequencyIndex = frequencyIndex;
        }

        /// <summary>
        /// Gives every frequency the same envelope; with null frequencies, EnvelopeIndexes stays
        /// null.
        /// </summary>
        public MultiTone(IReadOnlyList<double> frequencies, double level, int frequencyIndex, int envelopeIndex) : this(frequencies, level, frequencyIndex)
        {
            if (frequencies != null)
            {
                EnvelopeIndexes = Enumerable.Repeat(envelopeIndex, frequencies.Count).ToArray();
            }
        }

        public MultiTone(IReadOnlyList<double> frequencies, double level, int frequencyIndex, IReadOnlyList<int> envelopeIndexes) : this(frequencies, level, frequencyIndex)
        {
            if (frequencies != null)
            {
                // Enforces one envelope per frequency; the check is skipped when frequencies is
                // null.
                if (envelopeIndexes.Count != frequencies.Count)
                {
                    throw new ArgumentException("Count of envelope indexes must match to count of frequencies.", nameof(envelopeIndexes));
                }
                EnvelopeIndexes = envelopeIndexes;
            }
        }

        public override string ToString()
        {
            var freqText = Frequencies != null ? string.Join(", ", Frequencies) : "NULL";
            var envText = EnvelopeIndexes != null ? string.Join(", ", EnvelopeIndexes) : "NULL";
            return FormattableString.Invariant($"Level: {Level}, Frequencies: {freqText}, FrequencyIndex: {FrequencyIndex}, EnvelopeIndexes: {envText}");
        }

        #region IEquatable Implementation

        public override bool Equals(object obj)
        {
            return Equals(obj as MultiTone);
        }

        public bool Equals(MultiTone other)
        {
            // if they're the same instance, then they're equal
            if (ReferenceEquals(this, other))
                return true;

            // if we're comparing to a null object they're definitely not the same
            if (other == null) return false;

            // if either of the following are different the MultiTones are different
            if (FrequencyIndex != other.FrequencyIndex) return false;
            // Level uses a tolerant comparison, which is why GetHashCode leaves the Level out.
            if (!Level.ApproximatelyEquals(other.Level)) return false;

            // if we have envelope indexes and they don't, or vice versa, they're different
            if (EnvelopeIndexes == null && other.EnvelopeIndexes != null) return false;
            // Envelope lists compare in order and element by element; null equals only null.
            if (EnvelopeIndexes != null && (other.EnvelopeIndexes == null || !EnvelopeIndexes.SequenceEqual(other.EnvelopeIndexes))) return false;

            // otherwise, from here on in to determine equality we only need to 
            // determine if the contained frequencies are equal to each other.

            Debug.Assert(EnvelopeIndexes == null && other.EnvelopeIndexes == null 
                         || EnvelopeIndexes != null && EnvelopeIndexes.SequenceEqual(other.EnvelopeIndexes),
            "This is just post-check");

            // if we don't have any frequencies, and we made it this far, we're definitely equal
            if (Frequencies == null) return other.Frequencies == null;

            // A tolerance of zero means the frequencies must match exactly.
            return Frequencies.SequenceEqualWithinTolerance(other.Frequencies, 0d);
        }

        public override int GetHashCode()
        {
            // Combines all fields but the Level in order, so reordering frequencies or envelopes
            // changes the hash.
            var hashCode = -660660023;
            hashCode = hashCode * -1521134295 + FrequencyIndex.GetHashCode();
            if (Frequencies != null)
            {
                foreach (var frequency in Frequencies)
                {
                    hashCode = hashCode * -1521134295 + frequency.GetHashCode();
                }
            }
            if (EnvelopeIndexes != null)
            {
                foreach (var envelopeIndex in EnvelopeIndexes)
                {
                    hashCode = hashCode * -1521134295 + envelopeIndex.GetHashCode();
                }
            }
            return hashCode;
        }

        #endregion
    }
}
