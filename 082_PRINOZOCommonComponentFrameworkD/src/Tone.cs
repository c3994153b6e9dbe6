/*
 * Represents a frequency in Hz paired with a level in dB, both stored as public mutable fields.
 * Equality needs identical frequencies and levels that ApproximatelyEquals accepts, and the
 * operators check for nulls first. ToString writes the level before the frequency using the
 * invariant culture. FrequencyComparer orders tones by frequency alone.
 */
using PRINOZO.Common.Extensions.System;
using System;
using System.Collections.Generic;
using System.Globalization;

namespace PRINOZO.Common.ComponentFramework.Data
{
    [Serializable()]
    public class Tone : IEquatable<Tone>
    {
        public int Frequency; // Frequency in Hz
        public double Level; // Level in dB

        /// <summary>
        /// Without arguments, a tone is 1000 Hz at 40 dB.
        /// </summary>
        public Tone() : this(1000, 40) { }

        public Tone(int frequency, double level)
        {
            Frequency = frequency;
            Level = level;
        }

        public Tone(KeyValuePair<int,double> keyValuePair) 
            : this(keyValuePair.Key, keyValuePair.Value)
        {
        }

        public override bool Equals(object? obj)
        {
            return Equals(obj as Tone);
        }

        public static bool operator !=(Tone? lhs, Tone? rhs)
        {
            if (lhs is null)
                return !(rhs is null);

            return !lhs.Equals(rhs);
        }

        public static bool operator ==(Tone? lhs, Tone? rhs)
        {
            if (lhs is null)
                return rhs is null;
            return lhs.Equals(rhs);
        }

        /// <summary>
        /// Equality compares Level only approximately, so the hash uses the Frequency alone and
        /// tones that are equal have the same hash.
        /// </summary>
        public override int GetHashCode()
        {
            return Frequency;
        }

        public bool Equals(Tone? other)
        {
            if (ReferenceEquals(this, other))
                return true;

            if (other is null)
                return false;

            // Frequency is compared exactly and Level only approximately, which is why the hash
            // ignores Level.
            return Frequency == other.Frequency
                   && Level.ApproximatelyEquals(other.Level);
        }

        public override string ToString()
        {
            // The level comes first, so a 40 dB tone at 1000 Hz prints as "40 @ 1000 Hz".
            return string.Format(CultureInfo.InvariantCulture, "{1} @ {0} Hz", Frequency, Level);
        }

        public string ToString(int decimalDigits)
        {
            // With 1 digit the format is "f1", which turns 40 into "40.0" and gives "40.0 @ 1000
            // Hz".
            var levelText = Level.ToString("f" + decimalDigits.ToString(), CultureInfo.InvariantCulture);
            return string.Format(CultureInfo.InvariantCulture, "{1} @ {0} Hz", Frequency, levelText);
        }

        public class FrequencyComparer : IComparer<Tone>
        {
            public int Compare(Tone x, Tone y)
            {
                // Levels are ignored, so two tones at the same frequency compare as equal here
                // even when Equals would say they differ.
                return x.Frequency.CompareTo(y.Frequency);
            }
        }
    }
}
