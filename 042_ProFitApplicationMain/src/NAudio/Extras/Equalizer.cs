using System;
using NAudio.Wave;

namespace NAudio.Extras
{
    /// <summary>
    /// Peaking equalizer over a sample provider: one CustomBiQuadFilter per band and channel,
    /// each band's dB gain scaled by the given dB range. UpdateGains takes one gain a band, in
    /// band order; the filters take the new gains on the next read.
    /// </summary>
    public class Equalizer : ISampleProvider
    {
        private readonly ISampleProvider _sourceProvider;
        private readonly EqualizerBand[] _bands;
        private readonly CustomBiQuadFilter[,] _filters;
        private readonly int _channels;
        private volatile bool _updated;

        public Equalizer(ISampleProvider sourceProvider, EqualizerBand[] bands, float maxDbRange)
        {
            _sourceProvider = sourceProvider;
            _bands = bands;
            _channels = sourceProvider.WaveFormat.Channels;
            _filters = new CustomBiQuadFilter[_channels, bands.Length];
            for (int bandIndex = 0; bandIndex < bands.Length; bandIndex++)
            {
                var band = bands[bandIndex];
                for (int channel = 0; channel < _channels; channel++)
                {
                    _filters[channel, bandIndex] = CustomBiQuadFilter.PeakingEQ(WaveFormat.SampleRate, band.Frequency, band.Bandwidth, band.Gain, maxDbRange);
                }
            }
        }

        public WaveFormat WaveFormat => _sourceProvider.WaveFormat;

        /// <summary>
        /// No gains (null) leaves the bands as they are.
        /// </summary>
        public void UpdateGains(float[] gains)
        {
            if (gains == null)
            {
                return;
            }

            for (int bandIndex = 0; bandIndex < _bands.Length && bandIndex < gains.Length; bandIndex++)
            {
                _bands[bandIndex].Gain = gains[bandIndex];
            }

            _updated = true;
        }

        public int Read(Span<float> buffer)
        {
            int samplesRead = _sourceProvider.Read(buffer);

            if (_updated)
            {
                _updated = false;
                for (int bandIndex = 0; bandIndex < _bands.Length; bandIndex++)
                {
                    var band = _bands[bandIndex];
                    for (int channel = 0; channel < _channels; channel++)
                    {
                        _filters[channel, bandIndex].SetPeakingEq(WaveFormat.SampleRate, band.Frequency, band.Bandwidth, band.Gain);
                    }
                }
            }

            for (int n = 0; n < samplesRead; n++)
            {
                int channel = n % _channels;
                for (int bandIndex = 0; bandIndex < _bands.Length; bandIndex++)
                {
                    buffer[n] = _filters[channel, bandIndex].Transform(buffer[n]);
                }
            }

            return samplesRead;
        }
    }
}
