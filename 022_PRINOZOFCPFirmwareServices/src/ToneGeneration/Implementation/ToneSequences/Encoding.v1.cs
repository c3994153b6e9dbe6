/*
 * Encodes a tone sequence specification into a 12-byte header followed by 8 bytes per tone, and
 * exposes the encoder as a formatter delegate through an implicit conversion. Durations are stored
 * as 16-bit values and the ramp as an inverse of its length. Each tone is stored as three
 * fixed-point sine generator parameters computed for a 16 kHz sample rate.
 */
using System;
using System.Linq;
using CYNORIA.FenleRel;
using PRINOZO.Common.Extensions.System;

namespace PRINOZO.FCP.FirmwareServices.ToneGeneration.Implementation.ToneSequences
{
    /*
     * This class encodes a specification into a binary structure that the DORMEREX firmware understands.
     */

    public class ToneSequenceEncodingV1
    {
        private const int SampleRate = 16000;

        private static ushort EncodeInterStimulusIntervalOrToneDuration(double unencoded)
        {
            // this has two incorrect things about it: it's limited to 16 seconds, and you can't give 2x the tone duration for smooth alternating sequences.
            if (unencoded >= 1.0)
            {
                // Example: 100 ms gives 100 * 2 - 1 = 199; inputs of 16384 ms or more are held at
                // 32767 by Math.Min, and inputs below 1 ms give 1.
                var encoded = Convert.ToUInt16(Math.Min((unencoded * 2) - 1, 32767));
                return encoded > 32767 ? (ushort)32767 : encoded;
            }

            return 1;
        }

        private static ushort EncodeRampDuration(double unencoded)
        {
            // ok this is getting confusing, 
            // hze and presentation had a tone duration of 10 ms.
            // 204.8ms --> 2048/204.8 = 10 seconds intermediate value,

            if (unencoded == 0)
                return 32767;

            if (unencoded > 0)
                return Convert.ToUInt16(2048.0 / unencoded);

            return 32767;
        }

        private static byte[] EncodeToneParams(double unencoded)
        {
            // Scales a fraction to 16-bit fixed point, e.g. 0.5 * 32768 = 16384, and returns the
            // HighByte and then the LowByte of the result.
            var encoded = Convert.ToInt16(unencoded * 32768);
            return new[] { encoded.HighByte(), encoded.LowByte() };
        }

        private static byte[] EncodeSpecification(ToneSequenceSpecification spec)
        {

            // structure the sequence, and encode as per above.
            byte[] bytes = new byte[12 + spec.Tones.Count() * 8];
            bytes[0] = 0xbe;
            bytes[1] = 0xef;

            ushort temp = EncodeRampDuration(spec.RampDurationInMS);
            bytes[2] = temp.HighByte();
            bytes[3] = temp.LowByte();

            temp = EncodeInterStimulusIntervalOrToneDuration(spec.ToneDurationInMS);
            bytes[4] = temp.HighByte();
            bytes[5] = temp.LowByte();

            bytes[6] = 0;
            bytes[7] = 1;

            temp = EncodeInterStimulusIntervalOrToneDuration(spec.InterStimulusIntervalInMS);
            bytes[8] = temp.HighByte();
            bytes[9] = temp.LowByte();

            temp = (ushort)spec.MinSequenceCount;
            bytes[10] = temp.HighByte();
            bytes[11] = temp.LowByte();

            var i = 0;
            foreach (var each in spec.Tones)
            {
                // Alpha, State and Scale come from the sine generator parameters built for this
                // tone at SampleRate; Scale is halved before it is encoded.
                var ineoSpec = new SineGenerationParametersV1(() => SampleRate) { Tone = each };
                var yTemp = EncodeToneParams(ineoSpec.Alpha);
                bytes[12 + i * 8] = yTemp[0];
                bytes[13 + i * 8] = yTemp[1];

                yTemp = EncodeToneParams(ineoSpec.State);
                bytes[14 + i * 8] = yTemp[0];
                bytes[15 + i * 8] = yTemp[1];

                yTemp = EncodeToneParams(ineoSpec.Scale / 2);
                bytes[16 + i * 8] = yTemp[0];
                bytes[17 + i * 8] = yTemp[1];

                // reserved
                bytes[18 + i * 8] = 0;
                bytes[19 + i * 8] = 0;

                i += 1;
            }

            if (spec.Tones.Any())
                bytes[12 + spec.Tones.Count() * 8 - 1] = (byte) (spec.Repeats ? 3 : 2);

            return bytes;
        }

        /// <summary>
        /// The argument is not used; the conversion lets an instance be passed wherever the
        /// formatter delegate is expected.
        /// </summary>
        public static implicit operator Func<ToneSequenceSpecification, byte[]>(ToneSequenceEncodingV1 arg)
        {
            return EncodeSpecification;
        }
    }
}
