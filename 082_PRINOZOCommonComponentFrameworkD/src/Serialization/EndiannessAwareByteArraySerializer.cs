/*
 * Stores an EndiannessAwareByteArray under the "words" key as three fields separated by
 * semicolons: the endianness, the optional word size, and the bytes as hex. Deserialize splits the
 * text back into those three fields, parses each one, and rebuilds the array.
 */
using PRINOZO.Common.Extensions.System;
using System;
using System.Globalization;

namespace PRINOZO.Common.ComponentFramework.Data.Serialization
{
    public class EndiannessAwareByteArraySerializer : ParameterValueElementSerializerBase<EndiannessAwareByteArray>
    {
        private const char Delimiter = ';';

        protected override string TypeKey => "words";

        protected override string Serialize(object value)
        {
            var words = (EndiannessAwareByteArray) value.ThrowIfNull(nameof(value));
            // A null word size leaves the middle field empty, which gives text such as
            // "<endianness>;;<hex>". The hex text has no separator between bytes because an empty
            // separator is passed.
            return string.Format(CultureInfo.InvariantCulture,
                                 "{1}{0}{2}{0}{3}",
                                 Delimiter,
                                 words.ArrayEndianness,
                                 words.WordSize == null ? string.Empty : words.WordSize.ToString(),
                                 words.ToHexString(string.Empty));
        }

        public override object Deserialize(string valueAsString, string typeKey)
        {
            var tokens = valueAsString.ThrowIfNull(nameof(valueAsString)).Split(Delimiter);
            // Every other token count is rejected. This includes an empty string, which splits
            // into one token, and text with an extra ';' anywhere in it.
            if (tokens.Length != 3)
            {
                throw new InvalidOperationException(
                    "Cannot deserialize an EndiannessAwareByteArray because it is missing the expected tokens.");
            }

            var endiannessAsString = tokens[0];
            var wordSizeAsString = tokens[1];
            var binaryStringValue = tokens[2];

            var endianness = EnumUtils.Parse<Endianness>(endiannessAsString, false);
            int? wordSize = null;
            // An empty middle field becomes a null word size again, matching what Serialize writes
            // for null.
            if (wordSizeAsString.Length > 0)
            {
                wordSize = int.Parse(wordSizeAsString, CultureInfo.InvariantCulture);
            }

            // Two hex characters make one byte, so the length passed on is half the text length.
            // For example, 8 hex characters give 4 bytes.
            return new EndiannessAwareByteArray(
                binaryStringValue.GetBytesFromHexString().ToArray(binaryStringValue.Length / 2),
                wordSize,
                endianness);
        }
    }
}
