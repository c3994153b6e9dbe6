/*
 * Maps one string target parameter onto a fixed-size byte-array source parameter, which is passed
 * to the base class as its only source. Deserialize and Serialize mirror each other over the same
 * element count.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using PRINOZO.Common.ComponentFramework.Data;

namespace PRINOZO.Common.Parameters.Translators.StringEncoding
{
    /// <summary>
    /// Reads a byte-array parameter as a string in a given encoding, ending at the first NUL
    /// character, and writes a string back as its bytes, padded with zero bytes to the array's
    /// element count.
    /// </summary>
    public class EncodedStringStructureTranslator : ParameterRenamingTranslator<string>
    {
        private readonly ParameterIdentifier _sourceParameter;
        private readonly StringTranslatorTargetDefinition _target;
        /// <summary>
        /// The capacity in bytes of the source array; Serialize rejects longer text and pads
        /// shorter text up to it.
        /// </summary>
        private readonly int _elementCount;

        public EncodedStringStructureTranslator(ParameterIdentifier sourceParameter, StringTranslatorTargetDefinition target, int elementCount)
            : base(target.Parameter, new[] { sourceParameter })
        {
            _sourceParameter = sourceParameter;
            _target = target;
            _elementCount = elementCount;
        }

        public override int? OverrideElementCount => 1;

        public override string Deserialize(DigitalInstrumentValues variables)
        {
            // Each stored item is converted with Convert.ToByte, so boxed ints work as well as
            // bytes, but a value outside 0 to 255 throws OverflowException.
            var bytes = ((IEnumerable)variables[_sourceParameter]).Cast<object>().Select(b => Convert.ToByte(b, CultureInfo.InvariantCulture)).ToArray();
            var text = _target.Encoding.GetString(bytes);
            var end = text.IndexOf('\0');
            // Example with ASCII: the bytes 72, 105, 0, 0 decode to "Hi" plus two NULs, IndexOf
            // gives 2, and "Hi" is returned; with no NUL the full text comes back.
            return end < 0 ? text : text.Substring(0, end);
        }

        public override DigitalInstrumentValues Serialize(string structureToSerialize, IDictionary<ParameterIdentifier, object> parameters)
        {
            // Null is written as empty text, which gives an array of zeros only.
            var bytes = _target.Encoding.GetBytes(structureToSerialize ?? string.Empty);
            if (bytes.Length > _elementCount)
            {
                throw new ArgumentOutOfRangeException(nameof(structureToSerialize), structureToSerialize,
                    FormattableString.Invariant($"The text takes {bytes.Length} bytes, but {_sourceParameter} holds {_elementCount}."));
            }

            // Example: "Hi" in ASCII with an element count of 4 gives 72, 105, 0, 0; text of
            // exactly 4 bytes gets no padding.
            return new DigitalInstrumentValues { [_sourceParameter] = bytes.Concat(new byte[_elementCount - bytes.Length]).ToList() };
        }
    }
}
