using System.Collections.Generic;
using System.Linq;
using PRINOZO.Common.ComponentFramework.Data;
using PRINOZO.VirtualFitting.ComponentFramework.Data;

namespace PRINOZO.VirtualFitting.Services.TargetGeneration.Implementation.NativeTargets
{
    /// <summary>
    ///     Creates the MusicTarget which is based on enhanced NL2 music based target calculations
    /// </summary>
    public class MusicTarget : IMusicTarget
    {
        #region Constructor

        /// <summary>
        /// All five lists are indexed in step per channel, so the first four must be at least as
        /// long as ThresholdCompressionKneepoints. No more than 16 channels are allowed, matching
        /// ChannelFrequencies.
        /// </summary>
        public MusicTarget(
            IReadOnlyList<double> thresholdCompressionKneepoints,
            IReadOnlyList<double> gainsAtCompression,
            IReadOnlyList<double> thresholdEqualLoudnessKneepoints,
            IReadOnlyList<double> gainsAtEqualLoudness,
            IReadOnlyList<double> compressionRatios)
        {
            ThresholdCompressionKneepoints = thresholdCompressionKneepoints;
            GainsAtCompression = gainsAtCompression;
            ThresholdEqualLoudnessKneepoints = thresholdEqualLoudnessKneepoints;
            GainsAtEqualLoudness = gainsAtEqualLoudness;
            CompressionRatios = compressionRatios;
        }

        #endregion

        #region Properties

        /// <summary>
        ///     The corresponding compression kneepoints  (relative to threshold at the channel), of a
        ///     Compression Channel  at a given Gain relative to Gain for threshold.
        /// </summary>
        public IReadOnlyList<double> ThresholdCompressionKneepoints { get; }

        /// <summary>
        ///     array list of gain at the channel, relative to Gain at Threshold
        /// </summary>
        public IReadOnlyList<double> GainsAtCompression { get; }

        /// <summary>
        ///     the array list, of Kneepoint level (Relative to Threshold at the channel), at which point we
        ///     should transition to the conversion absolute input to EQ output to An Equal Loudness Channel ofor a given relative
        ///     Gain
        /// </summary>
        public IReadOnlyList<double> ThresholdEqualLoudnessKneepoints { get; }

        /// <summary>
        ///     array list absolute Gain at the channel for Equal Loudness Channel.
        /// </summary>
        public IReadOnlyList<double> GainsAtEqualLoudness { get; }

        /// <summary>
        ///     Not used currently. the Ratio used in Compression Channel for a given Gain relative to Gain for threshold
        /// </summary>
        public IReadOnlyList<double> CompressionRatios { get; }

        /// <summary>
        /// Channel i maps to ChannelFrequencies[i]; more than 16 channels would throw
        /// IndexOutOfRangeException in GetInputGainTargets.
        /// </summary>
        private static readonly int[] ChannelFrequencies =
            {200, 500, 1000, 1500, 2000, 2500, 3000, 3500, 4000, 4500, 5000, 5500, 6000, 6500, 7000, 7500};

        #endregion

        #region Method

        /// <summary>
        ///     Returns the input-gain spectrum targets along with the frequency
        /// </summary>
        /// <returns>Spectrum comprising of kneepoints</returns>
        public InputGainSpectrum GetInputGainTargets()
        {
            var frequencyInputGainKneepointsDictionary = new Dictionary<int, InputGainKneepoints>();
            for (var i = 0; i < ThresholdCompressionKneepoints.Count; i++)
            {
                var kneepointsList = new List<Kneepoint>();
                const double slopeLowerBand = 0.42857142857142866;
                // The first ten channels, 200 to 4500 Hz, keep the base point 6 dB below the
                // compression kneepoint; the higher channels keep it 3 dB below.
                var lowerCompressionThreshold = i < 10 ? 6.0 : 3.0;

                var baseGain = ThresholdCompressionKneepoints[i] - lowerCompressionThreshold;
                var maxGain = GainsAtCompression[i];
                // Gain rises with this slope from input 1 up to baseGain, e.g. kneepoint 40 at
                // channel 0 gives baseGain 34 and minGain = maxGain - 0.4286 * 33, about maxGain -
                // 14.1.
                var minGain = maxGain - slopeLowerBand * (baseGain - 1);
                kneepointsList.Add(new Kneepoint(1, minGain));
                // Input levels are truncated to int while gains stay double, so a kneepoint of
                // 40.7 lands at 40 and baseGain at 34.
                kneepointsList.Add(new Kneepoint((int) baseGain, maxGain));
                // Gain is flat at maxGain between baseGain and the compression kneepoint.
                kneepointsList.Add(new Kneepoint((int) ThresholdCompressionKneepoints[i], maxGain));

                var gainsAtEqualLoudness = GainsAtEqualLoudness[i];
                kneepointsList.Add(
                    new Kneepoint((int) ThresholdEqualLoudnessKneepoints[i], gainsAtEqualLoudness));
                // After the equal-loudness kneepoint, gain is held at that value up to input 130.
                kneepointsList.Add(new Kneepoint(130, gainsAtEqualLoudness));
                var inputGainKneepoints = new InputGainKneepoints(kneepointsList);
                frequencyInputGainKneepointsDictionary.Add(ChannelFrequencies[i], inputGainKneepoints);
            }

            // Values and Keys of the same unmodified Dictionary enumerate in matching order, so
            // each kneepoint set stays paired with its frequency.
            return new InputGainSpectrum(
                frequencyInputGainKneepointsDictionary.Values.ToArray(),
                new SpectrumDefinition(frequencyInputGainKneepointsDictionary.Keys));
        }

        #endregion
    }
}
