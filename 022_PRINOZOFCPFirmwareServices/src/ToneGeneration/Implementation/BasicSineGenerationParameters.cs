using PRINOZO.Common.ComponentFramework.Data;
using PRINOZO.Common.Serialization.Parameters.Attributes;
using System;

namespace PRINOZO.FCP.FirmwareServices.ToneGeneration.Implementation
{
    public class BasicSineGenerationParameters
    {
        public ushort Frequency
        {
            // Convert.ToUInt16 throws if the stored frequency is outside 0 to 65535.
            get => Convert.ToUInt16(Tone.DigitalValue.Frequency);
            set => Tone.DigitalValue.Frequency = value;
        }

        public double Level
        {
            get => Tone.DigitalValue.Level;
            set => Tone.DigitalValue.Level = value;
        }

        [ParameterAssociationAttribute("SineGeneratorTone")]
        public IAcousticValuePair<Tone> Tone { get; set; }

        public BasicSineGenerationParameters()
        {
            // The default is a 1000 Hz tone at -40.2628, anchored in the digital frame that the
            // accessors above read and write, with no translation between values.
            Tone = new AcousticValuePair<Tone>(AnchoredAcousticProperty.Digital, new NoopParameterTranslator<Tone>(), new Tone(1000, -40.2628));
        }
    }
}
