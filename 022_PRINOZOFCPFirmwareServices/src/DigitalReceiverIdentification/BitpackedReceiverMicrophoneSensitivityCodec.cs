using System;
using System.Collections.Generic;
using System.Linq;
using PRINOZO.Common.Extensions.System;

namespace PRINOZO.FCP.FirmwareServices.DigitalReceiverIdentification
{
    /// <summary>
    /// Codec that transforms decoded spectral sensitivity values in dB to encoded 10 bit binary field strings.
    /// </summary>
    public class BitpackedReceiverMicrophoneSensitivityCodec : IReceiverDataTypeLengthValueCodec<IReadOnlyCollection<double>>
    {
        /// <summary>
        /// Each spectral value occupies exactly 10 bits, packed most significant bit first with no
        /// padding between values.
        /// </summary>
        private const int ElementSizeInBits = 10;
        private readonly int _spectrumSize;
        private readonly double _baselineValue;
        private readonly int _offsetFromBaseline;

        /// <summary>
        /// Constructs an instance of BitPackedReceiverMicrophoneSensitivityCodec
        /// </summary>
        /// <param name="baselineValue">The smallest value in the output range. This forms the starting point
        /// from which the spectral values are added to deriveemit the result. we refer to it here
        /// as the baseline value, and it is emitted by e.g. ReceiverBaselineSensitivity and
        /// MicrophoneBaselineSensitivity TLV fields in the receiver EEPROM.</param>
        /// <param name="spectrumSize">The total count of spectral data elements on the encoded value.
        /// Normally present in the other TLV fields like SpectralIECGainAdjustments.</param>
        /// <param name="offsetFromBaseline">The offset from baseline given in ReceiverBaselineSensitivity
        /// or MicrophoneBaselineSensitivity TLV fields, to which spectral deltas are applied. The
        /// value passed in should match the numeric range that the target fields expect.</param>
        public BitpackedReceiverMicrophoneSensitivityCodec(double baselineValue, int spectrumSize = 100, int offsetFromBaseline = 50)
        {
            _spectrumSize = spectrumSize;
            _baselineValue = baselineValue;
            _offsetFromBaseline = offsetFromBaseline;
        }

        /// <summary>
        /// Whether the given type is supported by this codec. Only bit packed receiver sensitivities
        /// are supported by this codec.
        /// </summary>
        /// <param name="receiverDataAreaType">The receiver data area type to test.</param>
        /// <returns></returns>
        public bool IsSupported(ReceiverDataAreaType receiverDataAreaType)
        {
            return receiverDataAreaType == ReceiverDataAreaType.MicrophoneSensitivityOffsets ||
                   receiverDataAreaType == ReceiverDataAreaType.ReceiverSensitivityOffsets;
        }

        /// <summary>
        /// Encodes a sequence of double values, where each element the delta in dB, spectrally across 100 values.
        /// The values should range from between 0.0 dB inclusive to ~102.2, in 0.1 format.
        /// </summary>
        /// <param name="decoded"></param>
        /// <returns></returns>
        public IReadOnlyCollection<byte> Encode(IReadOnlyCollection<double> decoded)
        {
            byte resultByte = 0;
            int bitCount = 0;
            var byteList = new List<byte>();

            foreach (var protoValue in decoded)
            {
                // The stored value is the delta from baseline shifted up by the offset, in 0.1 dB
                // steps. Example: baseline 95.0, value 97.3, offset 50 gives 52.3, stored as 523.
                var binaryValue = ConvertTo10BitBinary(protoValue - _baselineValue + _offsetFromBaseline);
                int leftoverBits = ElementSizeInBits;

                while (leftoverBits > 0)
                {
                    // shiftRemainder is the index of the highest free bit in the current byte,
                    // counting 7 down to 0.
                    int shiftRemainder = 7 - (bitCount % 8);
                    int fittableBits = Math.Min(shiftRemainder + 1, leftoverBits);
                    int mask = (1 << fittableBits) - 1;
                    int shiftedBits = (binaryValue >> (leftoverBits - fittableBits)) & mask;
                    // Place the taken bits directly below any bits already written into the
                    // current byte.
                    resultByte |= (byte)(shiftedBits << (shiftRemainder - fittableBits + 1));
                    bitCount += fittableBits;
                    leftoverBits -= fittableBits;
                    // Only a byte that has just been filled is flushed; a partially filled byte
                    // carries over into the next value.
                    if (bitCount % 8 == 0)
                    {
                        byteList.Add((byte)(resultByte & 0xFF));
                        resultByte = 0;
                    }
                }
            }

            // A trailing partial byte is emitted with its low bits left zero. For example, 100
            // values make 1000 bits, which is 125 whole bytes, so no padding is needed.
            if (bitCount % 8 != 0)
            {
                byteList.Add((byte) (resultByte & 0xFF));
            }

            return byteList;
        }

        /// <summary>
        /// Decodes a bit packed encoded value in TLV format as a sequence of sensitivity deltas in dB.
        /// </summary>
        /// <param name="encoded"></param>
        /// <returns></returns>
        public IReadOnlyCollection<double> Decode(IReadOnlyCollection<byte> encoded)
        {
            encoded.ThrowIfNullOrEmpty(nameof(encoded));

            var result = new List<double>();

            // materialize encoded into a byte array for better performance.
            byte[] encodedBytes;
            encodedBytes = encoded as byte[] ?? new List<byte>(encoded).ToArray();

            int totalBits = _spectrumSize * ElementSizeInBits;
            // The input must hold at least spectrumSize values; extra trailing bytes are ignored.
            // For 100 values that is 125 bytes.
            if ((encodedBytes.Length * 8) < totalBits)
            {
                throw new ArgumentException(
                    $"Encoded byte array is too small to contain {_spectrumSize} values. " +
                    $"Expected at least {Math.Ceiling(totalBits / (double)8)} bytes but got {encodedBytes.Length}.");
            }

            int bitPos = 0;

            for (int i = 0; i < _spectrumSize; i++)
            {
                int combinedValue = 0;
                int leftoverBits = ElementSizeInBits;
                while (leftoverBits > 0)
                {
                    int byteIndex = bitPos / 8;
                    // Bits are read most significant first, matching the order used by Encode.
                    int bitIndex = 7 - (bitPos % 8);
                    int bitsToProcess = Math.Min(bitIndex + 1, leftoverBits);
                    byte currentByte = encodedBytes[byteIndex];
                    int mask = ((1 << bitsToProcess) - 1) << (bitIndex - bitsToProcess + 1);
                    int selectedBits = (currentByte & mask) >> (bitIndex - bitsToProcess + 1);
                    combinedValue |= selectedBits << (leftoverBits - bitsToProcess);
                    bitPos += bitsToProcess;
                    leftoverBits -= bitsToProcess;
                }
                
                // This inverts Encode. Example: raw 523 with offset 50 and baseline 95.0 gives
                // 52.3 - 50 + 95.0 = 97.3.
                double protoValue = (combinedValue / 10.0) - _offsetFromBaseline + _baselineValue;
                result.Add(protoValue);
            }

            return result;
        }

        /// <summary>
        /// Converts the given double dB decimal value into its 10 bit binary equivalent.
        /// </summary>
        /// <param name="number"></param>
        /// <returns></returns>
        /// <exception cref="ArgumentException"></exception>
        private static int ConvertTo10BitBinary(double number)
        {
            // Rounding to one decimal first keeps values such as 102.34 inside the 10-bit range
            // check.
            number = (double) Math.Round(number, 1);
            if (number > 102.3)
            {
                throw new ArgumentException($"{number} cannot be represented with only 10 bits.");
            }
            if (number < 0)
            {
                throw new ArgumentException($"{number} cannot be negative");
            }

            // The result lies between 0 and 1023, so the mask leaves it unchanged.
            return ((int)Math.Round(number * 10)) & 0x3FF;
        }
    }
}
