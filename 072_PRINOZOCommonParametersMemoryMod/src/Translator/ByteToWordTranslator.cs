/*
 * Converts a byte count to a word count and back for a fixed word size, rounding byte counts up to
 * whole words.
 */
using System;

namespace PRINOZO.Common.Parameters.MemoryModel.Translator
{
    public class ByteToWordTranslator : ITranslator
    {
        public readonly byte BytesPerWord;

        public ByteToWordTranslator(byte bytesPerWord)
        {
            // Zero would make the word conversions divide by zero.
            if (bytesPerWord == 0)
            {
                throw new ArgumentOutOfRangeException(nameof(bytesPerWord));
            }

            BytesPerWord = bytesPerWord;
        }

        public double ParamToDsp(double paramValue)
        {
            // Example with 4 bytes per word: 10 bytes rounds up to 12 and gives 3 words;
            // DspToParam(3) then returns 12, not 10.
            if (BytesPerWord is not 1 && paramValue % BytesPerWord is not 0)
            {
                paramValue += BytesPerWord - (paramValue % BytesPerWord);
            }

            return paramValue / BytesPerWord;
        }

        public double DspToParam(double dspValue) => dspValue * BytesPerWord;

        public bool ImpliedNegative => false;

        public bool IsLinear => true;
    }
}
