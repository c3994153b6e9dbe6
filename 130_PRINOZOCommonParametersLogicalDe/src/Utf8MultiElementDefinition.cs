/*
 * Treats a run of byte element definitions as one string parameter. The whole string is read-only
 * if any element is. Its key takes the first element's context, group and parameter indices with
 * element index -1. Multi-element decoding converts each element value to a byte and reads UTF-8
 * up to the first zero. Multi-element encoding writes the UTF-8 bytes and pads them with zeros to
 * exactly the element count; a string whose bytes exceed the count is rejected.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Text;
using PRINOZO.Common.Parameters.MemoryModel.Entity;

namespace PRINOZO.Common.Parameters.LogicalDefinitions
{
    /// <summary>
    /// A string parameter: its elements hold the UTF-8 bytes of the string, padded with zero bytes
    /// to the element count; the string ends at the first zero byte.
    /// </summary>
    public class Utf8MultiElementDefinition : ElementDefinition<string>, IMultiElementDefinition
    {
        private readonly IReadOnlyList<ElementDefinition<byte>> _elementDefinitions;

        public Utf8MultiElementDefinition(IEnumerable<ElementDefinition<byte>> elementDefinitions)
            : this(elementDefinitions.ToList())
        {
        }

        /// <summary>
        /// The public constructor turns the sequence into a list once, so the read-only check, the
        /// count and the first element all see the same items.
        /// </summary>
        private Utf8MultiElementDefinition(List<ElementDefinition<byte>> elementDefinitions)
            : base(elementDefinitions.Any(definition => definition.IsReadOnly))
        {
            // Rejected here because the key is taken from the first element.
            if (elementDefinitions.Count == 0)
            {
                throw new InvalidOperationException("Cannot create a string element definition with no elements in it.");
            }

            _elementDefinitions = elementDefinitions;
            var first = elementDefinitions[0].DefinitionKey;
            DefinitionKey = new ElementKey(first.ContextIndex, first.GroupIndex, first.ParameterIndex, -1);
        }

        public override ElementKey DefinitionKey { get; }

        public IReadOnlyList<IElementDefinition> Definitions => _elementDefinitions;

        /// <summary>
        /// The sum of the element widths: ten 8-bit elements give 80.
        /// </summary>
        public override int BitCount => _elementDefinitions.Sum(definition => definition.BitCount);

        /// <summary>
        /// The minimum is an empty string and the maximum is null.
        /// </summary>
        public override string MinValue => string.Empty;

        public override string MaxValue => null;

        public object DecodeElementValues(IEnumerable elementValues) =>
            ToString(elementValues.Cast<object>().Select(value => Convert.ToByte(value, CultureInfo.InvariantCulture)));

        public IEnumerable EncodeMultiElementParameterValue(object parameterValue)
        {
            var bytes = Encoding.UTF8.GetBytes(Cast(parameterValue));
            // Counts bytes, not characters. With 4 elements, "abcd" fits but "abcé" needs 5 bytes
            // and is rejected.
            if (bytes.Length > _elementDefinitions.Count)
            {
                throw new InvalidOperationException(FormattableString.Invariant(
                    $"Error encoding multi-element parameter value. Expected at most {_elementDefinitions.Count} bytes, but {bytes.Length} were specified."));
            }

            // With 4 elements, "ab" becomes the bytes of 'a' and 'b' followed by 0, 0.
            return bytes.Concat(Enumerable.Repeat((byte)0, _elementDefinitions.Count - bytes.Length)).ToList();
        }

        /// <summary>
        /// Bytes after the first zero are ignored, so padded "ab" decodes back to "ab".
        /// </summary>
        public override string DecodeValue(byte[] buffer, OutOfRangeCallback outOfRange) => ToString(buffer);

        /// <summary>Gives the UTF-8 bytes of the string alone; callers pad them to the element count.</summary>
        public override byte[] EncodeValue(string value, OutOfRangeCallback outOfRange) => Encoding.UTF8.GetBytes(value);

        /// <summary>
        /// Null becomes an empty string.
        /// </summary>
        public override string Cast(object obj) => Convert.ToString(obj, CultureInfo.InvariantCulture) ?? string.Empty;

        public override object CastAsObject(object obj) => Cast(obj);

        /// <summary>
        /// Stops at the first zero byte; with no zero byte, the whole sequence is decoded.
        /// </summary>
        private static string ToString(IEnumerable<byte> bytes) => Encoding.UTF8.GetString(bytes.TakeWhile(b => b != 0).ToArray());
    }
}
