/*
 * Reads eight signed 16-bit values from the device with one slave command and scales each into a
 * double. The 16 returned bytes are taken as big-endian pairs, sign-extended by ConvertToInt32 and
 * multiplied by a fixed factor.
 */
namespace PRINOZO.FCP.Protocols.BRASATEC.Roxo.Commands
{
    using PRINOZO.Common.ComponentFramework;
    using PRINOZO.Common.Logging;
    using PRINOZO.FCP.Protocols.Commands;
    using System;
    using System.Linq;

    public class RoxoReadFastLogMeansCommand
    {
        private const byte ReadFastLogMeansCommandCode = 0x0B;
        private const int ReturnWordCount = 8;
        private const int BytesPerWord = 2;

        /// <summary>
        /// A raw value of 256 scales to 20·log10(2), about 6.02, and -256 scales to about -6.02.
        /// </summary>
        private static readonly double IntToDoubleConversionFactor = Math.Log10(2) * 20 / 256;

        [NeedsDependency]
        private readonly ICanProcessSlaveCommand _slaveCommandProcessor;

        [NeedsDependency]
        private readonly ICategorizedLogger _logger;

        public double[] ReadAllFastLogMeanValues()
        {
            // Sends the one-byte command and requests 16 bytes; the loop below reads exactly that
            // many and expects no fewer.
            var returnBuffer = _slaveCommandProcessor.ProcessSlaveCommand(new[] { ReadFastLogMeansCommandCode }, ReturnWordCount * BytesPerWord);

            var output = new double[ReturnWordCount];
            for (var i = 0; i < ReturnWordCount; i++)
            {
                var startIndex = i * BytesPerWord;
                var intValue = ConvertToInt32(returnBuffer[startIndex], returnBuffer[startIndex + 1]);
                output[i] = intValue * IntToDoubleConversionFactor;
            }

            _logger.Debug(() => $"Read FLM -> {string.Join(" ", output)}");

            return output;
        }

        /// <summary>
        /// Treats the pair as a two's-complement word: 0x01,0x00 gives 256, while 0xFF,0xFE gives
        /// 65534, which exceeds 0x7FFF and becomes -2.
        /// </summary>
        public static int ConvertToInt32(byte mostSignificant, byte leastSignificant)
        {
            var intValue = (mostSignificant << 8) | leastSignificant;
            if (intValue > 0x7FFF)
            {
                intValue -= 0x10000;
            }

            return intValue;
        }
    }
}
