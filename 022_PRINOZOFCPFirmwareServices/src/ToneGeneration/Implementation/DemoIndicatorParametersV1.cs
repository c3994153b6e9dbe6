/*
 * Holds demo indicator settings bound by name to SSI device parameters. The tone's frequency and
 * level are exposed as flat properties, and the DSP channel is derived from the frequency through
 * a lookup the caller passes in.
 */
using PRINOZO.Common.ComponentFramework.Data;
using PRINOZO.Common.Serialization.Parameters.Attributes;
using System;

namespace PRINOZO.FCP.FirmwareServices.ToneGeneration.Implementation
{
    public class DemoIndicatorParametersV1
    {
        private readonly Func<uint, byte> _dspChannelLookup;

        public DemoIndicatorParametersV1(Func<uint, byte> dspChannelLookup)
        {
            _dspChannelLookup = dspChannelLookup;
            // Starts with a zero tone so that Frequency, Level and ChannelIndex can be read before
            // any value is loaded.
            Tone = new Tone(0, 0);
        }

        [ParameterAssociationAttribute("SineGeneratorTone")]
        public Tone Tone { get; set; }

        public ushort Frequency
        {
            // Convert.ToUInt16 throws OverflowException when the tone's frequency falls outside
            // the ushort range.
            get => Convert.ToUInt16(Tone.Frequency);
            set => Tone.Frequency = value;
        }

        public double Level
        {
            get => Tone.Level;
            set => Tone.Level = value;
        }

        [ParameterAssociation("SSIToneChIdx")]
        public byte ChannelIndex { get => _dspChannelLookup(Frequency); set { } }

        [ParameterAssociation("SSISineGeneratorEnable")]
        public bool IsSineGeneratorEnabled { get; set; }

        [ParameterAssociation("SSIUniqueToneIndicatorEnable")]
        public bool IsUniqueToneIndicatorEnabled { get; set; }

        [ParameterAssociation("SSIToneIdx")]
        public byte ToneIndex { get; set; }

        [ParameterAssociation("SSIPulseCount")]
        public byte PulseCount { get; set; }

        [ParameterAssociation("SSIIndicatorEnable")]
        public bool IsIndicatorEnabled { get; set; }

        [ParameterAssociation("SSIToneIndicatorEnable")]
        public bool IsToneIndicatorEnabled { get; set; }

        [ParameterAssociation("SSISpeechIdx")]
        public byte SpeechIndex { get; set; }

        [ParameterAssociation("SSISpeechLevelThreshold")]
        public double SpeechLevelThreshold { get; set; }

        [ParameterAssociation("SSICueSpeechIdx")]
        public byte CueSpeechIndex { get; set; }

        [ParameterAssociation("SSICueLevelThreshold")]
        public double CueLevelThreshold { get; set; }

        [ParameterAssociation("SSICueEnable")]
        public bool IsCueEnabled { get; set; }
    }
}
