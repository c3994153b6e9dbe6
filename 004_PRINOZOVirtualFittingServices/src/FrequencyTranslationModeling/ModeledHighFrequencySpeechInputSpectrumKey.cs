/*
 * A value-type dictionary key that names a pre-modeled high-frequency speech spectrum by a
 * bandwidth parameter set's knee frequency, splitting frequency and warping ratio plus a gain.
 * Hashing and equality both use exactly those four values and ignore which parameter set instance
 * was used, so keys built separately from equal settings find the same entry.
 */
using PRINOZO.VirtualFitting.Features.FrequencyTranslation;
using System;
using System.Collections.Generic;

namespace PRINOZO.VirtualFitting.Services.FrequencyTranslationModeling
{
    public struct ModeledHighFrequencySpeechInputSpectrumKey : IEquatable<ModeledHighFrequencySpeechInputSpectrumKey>
    {
        /// <summary>
        /// The private setters are only assigned in the constructor, so the key does not change
        /// once built.
        /// </summary>
        public BandwidthParameterSet BandwidthParameterSet { get; private set; }

        public int Gain { get; private set; }

        public ModeledHighFrequencySpeechInputSpectrumKey(BandwidthParameterSet bandwidthParameterSet, int gain)
        {
            BandwidthParameterSet = bandwidthParameterSet;
            Gain = gain;
        }

        /// <summary>
        /// Combines the four field hashes as ((((17·31+h1)·31+h2)·31+h3)·31+h4), with overflow
        /// wrapping in the default unchecked context. Any field added to Equals must also be added
        /// here, or equal keys could hash differently.
        /// </summary>
        public override int GetHashCode()
        {
            int hash = 17;
            // The values are boxed into a list only so that one loop can combine their hashes.
            var objects = new List<object>
            {
                BandwidthParameterSet.KneeFrequency,
                BandwidthParameterSet.SplittingFrequency,
                BandwidthParameterSet.WarpingRatio,
                Gain
            };

            foreach (object obj in objects)
            {
                hash = hash * 31 + obj.GetHashCode();
            }
            return hash;
        }

        /// <summary>
        /// Fields are compared in the same order as in the hash, and the comparison stops at the
        /// first mismatch.
        /// </summary>
        public bool Equals(ModeledHighFrequencySpeechInputSpectrumKey other)
        {
            if (BandwidthParameterSet.KneeFrequency != other.BandwidthParameterSet.KneeFrequency) return false;
            if (BandwidthParameterSet.SplittingFrequency != other.BandwidthParameterSet.SplittingFrequency) return false;
            if (BandwidthParameterSet.WarpingRatio != other.BandwidthParameterSet.WarpingRatio) return false;
            return Gain == other.Gain;
        }

        public override bool Equals(object obj)
        {
            // A null or any other type gives false.
            if (obj is ModeledHighFrequencySpeechInputSpectrumKey key)
            {
                return Equals(key);
            }
            return false;
        }

        /// <summary>
        /// Both operators delegate to Equals, so they share its field-by-field rule.
        /// </summary>
        public static bool operator ==(ModeledHighFrequencySpeechInputSpectrumKey key1, ModeledHighFrequencySpeechInputSpectrumKey key2)
        {
            return key1.Equals(key2);
        }

        public static bool operator !=(ModeledHighFrequencySpeechInputSpectrumKey key1, ModeledHighFrequencySpeechInputSpectrumKey key2)
        {
            return !key1.Equals(key2);
        }
    }
}
