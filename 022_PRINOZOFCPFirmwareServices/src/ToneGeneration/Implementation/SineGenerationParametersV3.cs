/*
 * Holds V3 sine generator settings as properties, each bound to a named firmware parameter through
 * ParameterAssociation so that a serializer can read them. The public constructor chains to the
 * private one, which resets every flag to false and every number to zero, and then it stores the
 * channel lookup callback. ChannelIndex is derived from the inherited Frequency at read time
 * through that callback, and assigning to it has no effect.
 */
using System;
using PRINOZO.Common.ComponentFramework.Data;
using PRINOZO.Common.Serialization.Parameters.Attributes;

namespace PRINOZO.FCP.FirmwareServices.ToneGeneration.Implementation
{
    public class SineGenerationParametersV3 : BasicSineGenerationParameters
    {
        /// <summary>
        /// This callback maps a frequency to a byte-sized DSP channel index. It is set by the
        /// caller and read only by ChannelIndex.
        /// </summary>
        private readonly Func<uint, byte> _dspChannelLookupFunc;

        /// <summary>
        /// Default Constructor with a function to retrieve the dsp channel for a given frequency.
        /// </summary>
        /// <param name="dspChannelLookupFunc">Function to retrieve the dsp channel for a given frequency.</param>
        public SineGenerationParametersV3(Func<uint, byte> dspChannelLookupFunc) : this()
        {
            // The callback is stored after the private constructor's defaults are in place.
            // Callers then set the flags they need through an object initializer.
            _dspChannelLookupFunc = dspChannelLookupFunc;
        }

        /// <summary>
        /// Constructor that sets all values to defaults.
        /// </summary>
        private SineGenerationParametersV3()
        {
            // Setting defaults to unused values
            CueEnable = false;
            CueLevelThreshold = 0.0;
            CueSpeechIndex = 0;
            IndicatorEnable = false;
            ToneIndicatorEnable = false;
            UseUniqueToneIndicator = false;
            SineGeneratorEnable = false;
            SpeechIndex = 0;
            SpeechLevelThreshold = 0.0;
            ToneIndex = 0;
            PulseCount = 0;
        }

        [ParameterAssociation("SSICueEnable")]
        public bool CueEnable { get; set; }

        [ParameterAssociation("SSICueLevelThreshold")]
        public double CueLevelThreshold { get; set; }

        [ParameterAssociation("SSICueSpeechIdx")]
        public byte CueSpeechIndex { get; set; }

        [ParameterAssociation("SSIIndicatorEnable")]
        public bool IndicatorEnable { get; set; }

        [ParameterAssociation("SSIToneIndicatorEnable")]
        public bool ToneIndicatorEnable { get; set; }

        [ParameterAssociation("SSIUniqueToneIndicatorEnable")]
        public bool UseUniqueToneIndicator { get; set; }

        [ParameterAssociation("SSISineGeneratorEnable")]
        public bool SineGeneratorEnable { get; set; }

        [ParameterAssociation("SSISpeechIdx")]
        public byte SpeechIndex { get; set; }

        [ParameterAssociation("SSISpeechLevelThreshold")]
        public double SpeechLevelThreshold { get; set; }

        [ParameterAssociation("SSIToneChIdx")]
        public byte ChannelIndex
        {
            // The channel is computed anew on every read, so it reflects the Frequency current at
            // serialization time rather than at construction.
            get => _dspChannelLookupFunc((uint)Frequency);
            // Values written here are ignored, so the channel follows Frequency and the callback
            // alone.
            set { }
        }

        /// <summary>
        /// The tone index is a byte with range 0 to 255. The tone generator sets it to 0.
        /// </summary>
        [ParameterAssociation("SSIToneIdx")]
        public byte ToneIndex { get; set; }

        /// <summary>
        /// The pulse count is a byte with range 0 to 255. The tone generator sets it to 0.
        /// </summary>
        [ParameterAssociation("SSIPulseCount")]
        public byte PulseCount { get; set; }
    }
}
