/*
 * Presents one byte element as a one-character string. Its key, bit count, range and byte coding
 * all come from a wrapped byte definition. Decoding turns the byte into a string and gives an
 * empty string for zero. Encoding needs the string's UTF-8 form to be at most one byte and passes
 * that byte to the wrapped definition, so its range checks still apply.
 */
using System;
using System.Globalization;
using System.Text;
using PRINOZO.Common.Parameters.MemoryModel.Entity;

namespace PRINOZO.Common.Parameters.LogicalDefinitions
{
    /// <summary>
    /// One character of a UTF-8 string, held as a single byte element. A character that UTF-8
    /// writes with more than one byte is out of range.
    /// </summary>
    public class Utf8ElementDefinition : ElementDefinition<string>
    {
        private readonly ByteElementDefinition _wrapped;

        public Utf8ElementDefinition(int contextIndex, int groupIndex, int parameterIndex, int elementIndex, byte bitCount, byte minValue, byte maxValue, bool isReadOnly = false)
            : base(isReadOnly)
        {
            _wrapped = new ByteElementDefinition(contextIndex, groupIndex, parameterIndex, elementIndex, bitCount, minValue, maxValue, isReadOnly);
        }

        public override ElementKey DefinitionKey => _wrapped.DefinitionKey;

        public override int BitCount => _wrapped.BitCount;

        /// <summary>
        /// The range ends are the byte limits shown as characters, so a limit of 65 shows as "A".
        /// </summary>
        public override string MinValue => ((char)_wrapped.MinValue).ToString();

        public override string MaxValue => ((char)_wrapped.MaxValue).ToString();

        public override string DecodeValue(byte[] buffer, OutOfRangeCallback outOfRange)
        {
            var value = _wrapped.DecodeValue(buffer, outOfRange);
            // Zero decodes to an empty string. A byte above 127 is not a full UTF-8 sequence, so
            // GetString gives the replacement character for it.
            return value == 0 ? string.Empty : Encoding.UTF8.GetString(new[] { value });
        }

        public override byte[] EncodeValue(string value, OutOfRangeCallback outOfRange)
        {
            // An empty string gives no bytes and encodes as 0, which decodes back to an empty
            // string. "ab" or "é" gives two bytes and is rejected.
            var bytes = Encoding.UTF8.GetBytes(value);
            if (bytes.Length > 1)
            {
                // The out-of-range callback is told first, and the exception is then thrown
                // whatever the callback does.
                outOfRange(this, OutOfRangeOperation.Set, value, MinValue, MaxValue);
                throw new InvalidOperationException(FormattableString.Invariant($"Cannot encode '{value}' in a single UTF-8 element."));
            }

            return _wrapped.EncodeValue(bytes.Length == 0 ? (byte)0 : bytes[0], outOfRange);
        }

        /// <summary>
        /// Convert.ToString gives an empty string for null.
        /// </summary>
        public override string Cast(object obj) => Convert.ToString(obj, CultureInfo.InvariantCulture);

        public override object CastAsObject(object obj) => Cast(obj);
    }
}
