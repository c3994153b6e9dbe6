using System;
using System.Linq;
using PRINOZO.Common.Extensions.System;

namespace PRINOZO.FCP.FirmwareServices.ToneGeneration.Implementation.ToneSequences
{
    /*
     * This class encodes a specification into a binary structure that the DORMEREX firmware understands.
     * The encoding is a variation on a 'packet' structure, where tones are; rampDuration, toneDuration, isi, minSequenceCount, [tone, tone, tone]
     * where the number of tones is variable.
     * 
     * 0xbe, 
     * 0xee,
     * 0xef,
     * r1, r2, r3, // ramp duration 
     * t1, t2, t3, // tone duration
     * 0, 0, 0x11,
     * s1, s2, s3, // inter stimulus interval
     * m1, m2, m3, // minimum sequence count
     * f1, f2, f3, // frequency #1
     * a1, a2, a3, // amplitude #1
     * r1, r2, r3, // reserved; the very last byte holds 3 when the sequence repeats, 2 otherwise
     * ## of the above f3, a3, r3 structures are repeated to allow additional tones.
     */

    public class ToneSequenceEncodingV2
    {
        private static uint EncodeInterStimulusInterval(double unencoded)
        {
            if (unencoded >= 1.0)
            {
                // Uses 2*ms - 1 as in version 1 but clamped to the uint range; values that round
                // to zero become 1.
                var encoded = Convert.ToUInt32(((unencoded * 2) - 1).Fix(0, 4_294_967_295));
                return (encoded == 0) ? 1 : encoded;
            }

            // Values under 1 ms map to the fixed code 0x080000 instead of a small count.
            return 0x080000;
        }

        private static uint EncodeRampDuration(double unencoded)
        {
            // Rate form, 0x080000/ms; for example 10 ms gives 52429. Zero or negative maps to
            // 0x080000.
            return unencoded > 0D ? Convert.ToUInt32(0x080000 / unencoded) : 0x080000;
        }

        private static uint EncodeToneDuration(double unencoded)
        {
            if (unencoded >= 0.001)
            {
                var encoded = Convert.ToUInt32(((unencoded * 2) - 1).Fix(0, 4_294_967_295));
                // Capped at 8191, so 4096 ms and longer all encode the same.
                return encoded > 8191 ? 8191 : encoded;
            }

            return 1;
        }

        private static byte[] EncodeSpecification(ToneSequenceSpecification spec)
        {
            // An 18 byte header plus 9 bytes per tone, each field three bytes big-endian.
            var bytes = new byte[18 + spec.Tones.Count() * 9];
            bytes[0] = 0xbe;
            bytes[1] = 0xee;
            bytes[2] = 0xef;

            Array.Copy(EncodeRampDuration(spec.RampDurationInMS).To24BitBigEndianInt(), 0, bytes, 3, 3);
            Array.Copy(EncodeToneDuration(spec.ToneDurationInMS).To24BitBigEndianInt(),0, bytes, 6, 3);

            bytes[9] = 0;
            bytes[10] = 0;
            bytes[11] = 0x11;

            Array.Copy(EncodeInterStimulusInterval(spec.InterStimulusIntervalInMS).To24BitBigEndianInt(),0, bytes, 12, 3);
            Array.Copy(spec.MinSequenceCount.To24BitBigEndianInt(),0, bytes, 15, 3);

            var i = 0;
            foreach (var each in spec.Tones)
            {
                // Frequency is scaled by 0.032; for example 1000 Hz gives 32.
                var freqBytes = Convert.ToInt32(Math.Round(each.DigitalValue.Frequency * 0.032d)).To24BitBigEndianInt();
                var ampBytes = EncodeAmplitude(each.DigitalValue.Level).To24BitBigEndianInt();

                Array.Copy(freqBytes, 0, bytes, 18 + i * 9, 3);
                Array.Copy(ampBytes, 0, bytes, 21 + i * 9, 3);

                bytes[24 + i * 9] = 0;
                bytes[25 + i * 9] = 0;
                bytes[26 + i * 9] = 0;

                i += 1;
            }

            if (spec.Tones.Any())
                bytes[18 + spec.Tones.Count() * 9 - 1] = (byte)(spec.Repeats ? 3 : 2);

            return bytes;
        }

        private static int EncodeAmplitude(double levelInDBFS)
        {
            double amplitude;
            // dBFS to linear: -6 dB gives about 0.501, times 0x800000 about 4.2 million. Levels at
            // or above 0 use a fixed value just under full scale, keeping the result below
            // 0x800000.
            if (levelInDBFS < 0)
                amplitude = Math.Pow(10d, levelInDBFS / 20d);
            else
                amplitude = 0.9935735d;

            return Convert.ToInt32(amplitude * 0x800000);
        }

        public static implicit operator Func<ToneSequenceSpecification, byte[]>(ToneSequenceEncodingV2 arg)
        {
            return EncodeSpecification;
        }
    }
}
