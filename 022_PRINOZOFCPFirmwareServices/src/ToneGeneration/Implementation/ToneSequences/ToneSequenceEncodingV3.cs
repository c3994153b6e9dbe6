/*
 * Encodes a ToneSequenceSpecification into a byte frame: an 18-byte header of three fixed bytes,
 * four 24-bit big-endian fields and three more fixed bytes, then 9 bytes per tone. The encoding is
 * reached only through the implicit conversion to Func, which returns the static
 * EncodeSpecification.
 */
#region Using Directives

using System;
using System.Linq;
using PRINOZO.Common.ComponentFramework.Data;
using PRINOZO.Common.EAModel.Tones;
using PRINOZO.Common.Extensions.System;

#endregion Using Directives

namespace PRINOZO.FCP.FirmwareServices.ToneGeneration.Implementation.ToneSequences
{
    public class ToneSequenceEncodingV3
    {
        /// <summary>
        /// A value of 1 or more becomes value*2.5-1 passed through Fix, so 10 gives 24; a zero
        /// result is raised to 1, and any value below 1 gives the constant 419430.
        /// </summary>
        private static uint EncodeInterStimulusInterval(double unencoded)
        {
            if (unencoded >= 1)
            {
                uint encodedResult = Convert.ToUInt32((unencoded * 2.5D - 1D).Fix());

                if (encodedResult == 0)
                {
                    return 1;
                }
                else
                {
                    return encodedResult;
                }
            }

            return 419430;
        }

        /// <summary>
        /// Divides 419430 by the duration, and Convert rounds the quotient to the nearest integer,
        /// so 10 gives 41943. Zero or negative input gives 419430. A very small positive duration
        /// such as 0.00001 pushes the quotient past the uint range, and Convert throws
        /// OverflowException.
        /// </summary>
        private static uint EncodeRampDuration(double unencoded)
        {
            if (unencoded <= 0)
            {
                return 419430;
            }

            return Convert.ToUInt32(419430 / unencoded);
        }

        /// <summary>
        /// Uses the same value*2.5-1 mapping as the interstimulus interval but caps the result at
        /// 0x1FFF. For example, 5000 gives 12499, which is capped to 8191. Any value below 0.001
        /// gives 1.
        /// </summary>
        private static uint EncodeToneDuration(double unencoded)
        {
            if (unencoded >= 0.001)
            {
                uint encodedResult = Convert.ToUInt32((unencoded * 2.5D - 1D).Fix());

                if (encodedResult > 0x1FFF)
                {
                    return 0x1FFF;
                }
                else
                {
                    return encodedResult;
                }
            }

            return 1;
        }

        private static byte[] EncodeSpecification(ToneSequenceSpecification spec)
        {
            // The length is 18 plus 9 per tone, so two tones make 36 bytes. Tones is enumerated
            // several times and must yield the same items each time.
            var retVal = new byte[18 + spec.Tones.Count() * 9];

            retVal[0] = 0xBE;
            retVal[1] = 0xEE;
            retVal[2] = 0xEF;
            // 3 byte segment - ramp rate
            Array.Copy(EncodeRampDuration(spec.RampDurationInMS).To24BitBigEndianInt(), 0, retVal, 3, 3);
            // 3 byte segment - tone duration
            Array.Copy(EncodeToneDuration(spec.ToneDurationInMS).To24BitBigEndianInt(), 0, retVal, 6, 3);
            // 3 bytes NOT USED
            retVal[9] = 0x00;
            retVal[10] = 0x00;
            retVal[11] = 0x11;
            // 3 byte segment - Inter-stimulus Interval
            Array.Copy(EncodeInterStimulusInterval(spec.InterStimulusIntervalInMS).To24BitBigEndianInt(), 0, retVal, 12, 3);
            // 3 byte segment - Repeat count
            Array.Copy(spec.MinSequenceCount.To24BitBigEndianInt(), 0, retVal, 15, 3);

            var toneInstructionOffset = 0;

            foreach (IAcousticValuePair<Tone> tone in spec.Tones)
            {
                // The frequency is scaled by 0.032 and rounded, so 1000 gives 32.
                byte[] freq = Convert.ToInt32(Math.Round(tone.DigitalValue.Frequency * 0.032)).To24BitBigEndianInt();
                byte[] amp = EncodeAmplitude(tone.DigitalValue.Level).To24BitBigEndianInt();

                Array.Copy(freq, 0, retVal, 18 + toneInstructionOffset * 9, 3);
                Array.Copy(amp, 0, retVal, 21 + toneInstructionOffset * 9, 3);
                retVal[24 + toneInstructionOffset * 9] = 0x00;
                retVal[25 + toneInstructionOffset * 9] = 0x00;
                retVal[26 + toneInstructionOffset * 9] = 0x00;
                toneInstructionOffset++;
            }

            // Last byte of edit .fif defines play or play continuous.
            if (spec.Tones.Any())
            {
                // Overwrites the last zero byte of the final tone block; with no tones the frame
                // is only the header and carries no marker.
                retVal[18 + spec.Tones.Count() * 9 - 1] = (byte)(spec.Repeats ? 0x03 : 0x02);
            }
            return retVal;
        }

        /// <summary>
        /// Converts dBFS to a linear gain and scales it by 2^23, so -6 gives a gain of about 0.501
        /// and the value 4204263; zero or positive levels use a fixed gain just below 1.
        /// </summary>
        private static int EncodeAmplitude(double levelInDBFS)
        {
            double linear;

            if (levelInDBFS < 0)
            {
                linear = Math.Pow(10, levelInDBFS / 20);
            }
            else
            {
                linear = 0.9935735D;
            }

            return Convert.ToInt32(linear * 8388608);
        }

        /// <summary>
        /// The instance holds no state and is ignored; every ToneSequenceEncodingV3 converts to the
        /// same static delegate.
        /// </summary>
        public static implicit operator Func<ToneSequenceSpecification, byte[]>(ToneSequenceEncodingV3 arg)
        {
            return EncodeSpecification;
        }
    }
}
