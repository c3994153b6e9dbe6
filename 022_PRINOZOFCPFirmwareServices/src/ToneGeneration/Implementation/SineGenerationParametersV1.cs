using System;
using PRINOZO.Common.ComponentFramework.Data;
using PRINOZO.Common.Serialization.Parameters.Attributes;

namespace PRINOZO.FCP.FirmwareServices.ToneGeneration.Implementation
{
    public class SineGenerationParametersV1 : BasicSineGenerationParameters
    {
        private const double TwoPi = 2*Math.PI;

        /// <summary>
        /// Default constructor.
        /// </summary>
        /// <param name="sampleRateProviderFunc">Provider for the device sample frequency.</param>
        public SineGenerationParametersV1(Func<int> sampleRateProviderFunc)
        {
            _sampleRateProviderFunc = sampleRateProviderFunc;
        }

        /// <summary>
        /// Gets or sets Sine Generator Alpha.
        /// </summary>
        [ParameterAssociation("SineGeneratorAlpha")]
        public double Alpha
        {
            // Cosine of one sample's phase step; for example 1000 Hz at 20000 Hz gives cos(0.314),
            // about 0.951. A zero sample rate gives cos of infinity, which is NaN.
            get { return Math.Cos(TwoPi * Frequency / _sampleRateProviderFunc()); }
            set { }
        }

        /// <summary>
        /// Gets or sets Sine Generator State.
        /// </summary>
        [ParameterAssociation("SineGeneratorState1")]
        public double State
        {
            // Initial oscillator state, which is amplitude times the sine of one phase step, so
            // the amplitude comes from ExtrapolatedLevel.
            get { return ExtrapolatedLevel * Math.Sin(TwoPi * Frequency / _sampleRateProviderFunc()); }
            set { }
        }

        /// <summary>
        /// Gets or sets Sine Generator sScale.
        /// </summary>
        [ParameterAssociation("SineGeneratorScale")]
        public double Scale
        {
            // Converts dB to a linear factor; for example a level of -10 dB gives scale -8.06 dB,
            // about 0.395.
            get { return Math.Pow(10.0, ExtrapolatedScale / 20.0); }
            set { }
        }

        /// <summary>
        /// Sine Generator extrapolation of relative digital level from acoustic level for 100 % intensity.
        /// </summary>
        private double ExtrapolatedLevel
        {
            get
            {
                // Above -40 dB the amplitude is fixed at 0.8 and loudness is set through Scale; at
                // or below -40 dB the amplitude itself follows the level.
                if (Tone.AcousticValue.Level > -40.0) return 0.8;
                // For example, -50 dB gives 10^(-12/20), about 0.251.
                return Math.Pow(10.0, (Tone.AcousticValue.Level + 38.0) / 20.0);
            }
        }

        /// <summary>
        /// Sine Generator scale in dB derived from the acoustic level.
        /// </summary>
        private double ExtrapolatedScale
        {
            get
            {
                double scale = 0.0;
                // This threshold must match ExtrapolatedLevel so that the two properties split the
                // level between amplitude and scale in the same way.
                if (Tone.AcousticValue.Level > -40.0)
                {
                    scale = (Tone.AcousticValue.Level) + 1.9382;
                }
                else
                {
                    scale = -38.0;
                }

                return scale;
            }
        }

        /// <summary>
        /// Provider to get the device sample frequency.
        /// </summary>
        private readonly Func<int> _sampleRateProviderFunc;
    }
}
