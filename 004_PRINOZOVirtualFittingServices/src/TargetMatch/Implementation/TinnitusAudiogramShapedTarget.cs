using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using PRINOZO.Common.ComponentFramework;
using PRINOZO.Common.ComponentFramework.Data;
using PRINOZO.Common.Extensions.System;
using PRINOZO.Common.Logging;
using PRINOZO.TeldeLia.Definition.ProductStructures;
using PRINOZO.VirtualFitting.ComponentFramework.Data;
using PRINOZO.VirtualFitting.Features.Tinnitus;
using PRINOZO.VirtualFitting.Services.RealEarModeling.AcousticViewConversion;

namespace PRINOZO.VirtualFitting.Services.TargetMatch.Implementation
{
    /// <summary>
    /// Turns an audiogram into per-band tinnitus noise levels in dB SPL at the centers of the
    /// tinnitus product channels. The audiogram is resampled onto those centers, then the method
    /// adds the HL-to-SPL conversion for insert earphones and an extra 0 to 6 dB. It subtracts a
    /// correction when a band is narrower than the auditory bandwidth, optionally takes off a
    /// further 6 dB, and removes a per-band vent offset. The two static helpers supply the band
    /// centers and vent offsets.
    /// </summary>
    public class TinnitusAudiogramShapedTarget : ITinnitusAudiogramShapedTarget
    {
        /// <summary>
        /// Neither this field nor the channel configuration is set by the constructor; both must be
        /// populated before GetStimulusLevelsInDecibelsSpl runs.
        /// </summary>
        [NeedsDependency]
        private readonly IAcousticViewConversionService _acousticViewConversionService;
        [NeedsDependency]
        private readonly IChannelConfiguration _channelConfiguration;
        private readonly ICategorizedLogger _categorizedLogger;

        public TinnitusAudiogramShapedTarget(Logger logger)
        {
            _categorizedLogger = logger.ThrowIfNull(nameof(logger)).BindCategory(this);
        }

        public IReadOnlyList<double> GetStimulusLevelsInDecibelsSpl(
            ITinnitusFeaturePreset tinnitusFeaturePreset,
            AudiogramSpectrum audiogram,
            bool applyTargetMatchOffset)
        {
            var tinnitusProductChannels = _channelConfiguration.TinnitusProductChannels;

            // Frequencies, bandwidths and vent offsets below all follow the channel order, and the
            // final index-wise subtraction relies on that order.
            var noiseBandSpectrumDefinition = GetNoiseBandSpectrumDefinition(tinnitusProductChannels);

            var frequencies = noiseBandSpectrumDefinition.Frequencies.AsReadOnlyList();
            var bandwidthsAroundCenterFrequency = tinnitusProductChannels
                .Select(pc => pc.HighFrequency - pc.LowFrequency).AsReadOnlyList();

            // Linear interpolation between audiogram points, held flat beyond the outermost ones.
            var audiogramSpl = audiogram.ToInterpolatedSpectrum().AdaptWithInterpolation(
                noiseBandSpectrumDefinition,
                InterpolationAlgorithm.Linear,
                ExtrapolationMethod.HorizontalExtension);

            // Adds more for milder loss. At 40 dB, (100-40)/100 = 0.6, giving 3.6 dB. At 0 dB, 1.0
            // gives 6 dB. At 120 dB, -0.2 clamps to 0.
            var audiogramIndB = new Spectrum(audiogramSpl.Levels
                .Select(x => (100 - x) / 100)
                .Select(v => v.LimitByBound(0, 1))
                .Select(x => x * 6),
                noiseBandSpectrumDefinition);

            // Auditory filter bandwidth 24.7*(4.37*f/1000+1) Hz in dB. At 1000 Hz this is
            // 24.7*5.37 = 132.6 Hz, about 21.2 dB.
            var camBandwidthAtNoiseBandFrequenciesIndB = new Spectrum(frequencies
                .Select(freq => 10 * Math.Log10(24.7 * ((4.37 * freq / 1000.0) + 1.0))),
                noiseBandSpectrumDefinition);

            // Channel width in dB; a 500 Hz wide channel gives about 27.0 dB.
            var noiseBandwidthIndB = new Spectrum(bandwidthsAroundCenterFrequency
                .Select(x => 10 * Math.Log10(x)),
                noiseBandSpectrumDefinition);

            // Positive only for bands narrower than the auditory bandwidth. At 1000 Hz, a 100 Hz
            // band gives 21.2 - 20 = 1.2 dB. A 500 Hz band gives a negative value, which is
            // clamped to 0.
            var correctionIndBPerNoiseBand = new Spectrum(
                noiseBandSpectrumDefinition.Frequencies
                    .Select(key => (camBandwidthAtNoiseBandFrequenciesIndB[key] - noiseBandwidthIndB[key]).LimitByLowerBound(0)),
                noiseBandSpectrumDefinition);

            var adaptedHLtoSpl = HearingLossToSoundPressureLevelConverter.HearingLossToSoundPressureLevelForInsertEarphones.AdaptWithInterpolation(
                noiseBandSpectrumDefinition,
                InterpolationAlgorithm.Linear,
                ExtrapolationMethod.HorizontalExtension);

            // The audiogram, the HL-to-SPL conversion and the 0-6 dB boost are added, then the
            // narrow-band correction is subtracted.
            var audiogramShapedNoiseLevelsSpl = audiogramSpl
                + adaptedHLtoSpl
                + audiogramIndB
                - correctionIndBPerNoiseBand;

            // Three decimals in invariant culture keep the logged levels independent of locale.
            var debugString = string.Join(",", audiogramShapedNoiseLevelsSpl.Levels.SelectToArray(l => l.ToString("f3", CultureInfo.InvariantCulture)));
            _categorizedLogger.Debug(FormattableString.Invariant($"Audiogram shaped noise levels in dB SPL {debugString}"));

            if (applyTargetMatchOffset)
            {
                // Applied after the debug log, so the logged levels exclude this 6 dB reduction.
                audiogramShapedNoiseLevelsSpl -= 6;
            }

            //subtract the vent compensation
            var ventOffsets = GetOffsetsForVentCompensation(noiseBandSpectrumDefinition, _acousticViewConversionService);

            _categorizedLogger.Debug(FormattableString.Invariant($"Audiogram shaped vent offsets {string.Join(",", ventOffsets)}"));

            // Offsets are whole dB and are subtracted by index, band for band.
            return audiogramShapedNoiseLevelsSpl.Levels.AsReadOnlyList()
                .Select((v, i) => v - ventOffsets[i])
                .AsReadOnlyList();
        }

        /// <summary>
        /// Each band center is the midpoint of its channel edges; edges of 1000 and 2000 give 1500.
        /// </summary>
        public static SpectrumDefinition GetNoiseBandSpectrumDefinition(IReadOnlyList<IProductChannel> tinnitusProductChannels)
        {
            return new SpectrumDefinition(tinnitusProductChannels
                .Select(pc => (pc.HighFrequency + pc.LowFrequency) / 2).AsReadOnlyList());
        }

        /// <summary>
        /// This method will always use the non-adaptive guidance vent
        /// </summary>
        public static IReadOnlyList<int> GetOffsetsForVentCompensation(SpectrumDefinition noiseBandCenterFrequencies, IAcousticViewConversionService acousticViewConversionService)
        {
            // Convert.ToInt32 rounds each level to the nearest integer, with ties to even, so 2.5
            // becomes 2 and 3.5 becomes 4.
            return acousticViewConversionService.GetVentOut(noiseBandCenterFrequencies, false).Levels.AsReadOnlyList()
                .Select(Convert.ToInt32).AsReadOnlyList();
        }
    }
}
