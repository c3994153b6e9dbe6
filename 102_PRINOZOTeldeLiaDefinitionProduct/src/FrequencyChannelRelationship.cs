/*
 * Pairs a frequency with an array of channel indexes and gives the pair value equality over the
 * frequency and the array's contents.
 */
using System.Linq;

namespace PRINOZO.TeldeLia.Definition.ProductStructures
{
    public struct FrequencyChannelRelationship
    {
        public int Frequency;

        public int[] ChannelIndexes;

        public FrequencyChannelRelationship(int frequency, int[] channelIndexes)
        {
            this.Frequency = frequency;
            this.ChannelIndexes = channelIndexes;
        }

        public override bool Equals(object obj)
        {
            // Null and boxed values of any other type never compare equal.
            if (!(obj is FrequencyChannelRelationship))
            {
                return false;
            }
            return this.Equals((FrequencyChannelRelationship) obj);
        }

        public bool Equals(FrequencyChannelRelationship other)
        {
            // Contents are compared in order, so [1,2] and [2,1] are unequal.
            return this.Frequency == other.Frequency
                   && this.ChannelIndexes.SequenceEqual(other.ChannelIndexes);
        }

        public static bool operator ==(FrequencyChannelRelationship first, FrequencyChannelRelationship second)
        {
            return first.Equals(second);
        }

        public static bool operator !=(FrequencyChannelRelationship first, FrequencyChannelRelationship second)
        {
            return !first.Equals(second);
        }

        public override int GetHashCode()
        {
            unchecked // Overflow is fine, just wrap
            {
                int channelIndexesHash = 0;
                if (this.ChannelIndexes != null)
                {
                    foreach (var channelIndex in this.ChannelIndexes)
                    {
                        // The hash depends on order, as Equals does, and a null array hashes the
                        // same as an empty one.
                        channelIndexesHash = channelIndexesHash * 23 + channelIndex;
                    }
                }
                // For frequency 1000 and indexes [1,2], the array hash is (1*23)+2 = 25 and the
                // result is (391+1000)*23+25 = 32018.
                return ((17*23) + this.Frequency.GetHashCode()) * 23 + channelIndexesHash;
            }
        }
    }
}
