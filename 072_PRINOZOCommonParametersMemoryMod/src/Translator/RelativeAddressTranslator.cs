/*
 * Converts a byte offset to a word address counted from BaseAddress and back, rounding offsets up
 * to whole words as ByteToWordTranslator does.
 */
using System;

namespace PRINOZO.Common.Parameters.MemoryModel.Translator
{
    public class RelativeAddressTranslator : ITranslator
    {
        public readonly uint BaseAddress;
        public readonly byte BytesPerWord;

        public RelativeAddressTranslator(uint baseAddress, byte bytesPerWord)
        {
            if (bytesPerWord == 0)
            {
                throw new ArgumentOutOfRangeException(nameof(bytesPerWord));
            }

            BaseAddress = baseAddress;
            BytesPerWord = bytesPerWord;
        }

        public double ParamToDsp(double paramValue)
        {
            // Example with base 256 and 2 bytes per word: offset 7 rounds up to 8 and gives
            // address 260; DspToParam(260) returns 8.
            if (BytesPerWord is not 1 && paramValue % BytesPerWord is not 0)
            {
                paramValue += BytesPerWord - (paramValue % BytesPerWord);
            }

            return BaseAddress + (paramValue / BytesPerWord);
        }

        /// <summary>
        /// Addresses below BaseAddress give negative offsets.
        /// </summary>
        public double DspToParam(double dspValue) => (dspValue - BaseAddress) * BytesPerWord;

        public bool ImpliedNegative => false;

        public bool IsLinear => true;
    }
}
