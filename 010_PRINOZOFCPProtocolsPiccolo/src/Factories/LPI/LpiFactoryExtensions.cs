/*
 * Builds LPI write and check commands from typed values, as extension methods over two command
 * factories. Each write helper turns a collection of typed values into one element definition per
 * value, numbered from the starting element index. It then hands the values and definitions to a
 * private packer, which runs them through a non-compressed logical parameter codec and returns the
 * packed bytes. Those bytes go to the factory's CreateCommand or CreateTryCommand, together with
 * the element count, bit width, sign flag and a float-conversion value. Each Create method has a
 * Try twin that differs only in the factory call and the command's result type.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using PRINOZO.Common.Parameters.LogicalDefinitions;
using PRINOZO.Common.Parameters.LogicalModel;
using PRINOZO.Common.Parameters.MemoryModel.Entity;
using PRINOZO.FCP.Protocols.Piccolo.Commands;
using PRINOZO.FCP.Protocols.Piccolo.Factories.Implementations;

namespace PRINOZO.FCP.Protocols.Piccolo.Factories.LPI
{
    /// <summary>
    /// Extension that lets callers pass element keys directly instead of prebuilt protocol context
    /// requests.
    /// </summary>
    [Obsolete("Use myPiccoloProtocol.Services.Programming.Lpi.CheckParametersV1 instead.")]
    public static class CheckParametersCommandFactoryExtensions
    {
        [Obsolete("Use myPiccoloProtocol.Services.Programming.Lpi.CheckParametersV1 instead.")]
        public static IPiccoloCommand<int> CreateCommand(this ICheckParametersCommandFactory checkParametersCommandFactory, IEnumerable<ElementKey> elementKeys)
        {
            // Each element key is turned into a protocol context request by the shared request
            // factory. The resulting requests go unchanged to the factory's own CreateCommand
            // overload.
            var parameters = ProtocolContextRequestFactory.Common.CreateProtocolContextRequests(elementKeys);
            return checkParametersCommandFactory.CreateCommand(parameters);
        }
    }

    /// <summary>
    /// Every public method here follows one pattern: count the values, build matching definitions,
    /// pack them, and call the factory with sign and width settings fixed per value type. The
    /// packer pairs values with definitions by position, so the definition list must be built in
    /// the same order and with the same count as the values.
    /// </summary>
    [Obsolete("Use myPiccoloProtocol.Services.Programming.Lpi.SetParameterArrayByIdV1 instead.")]
    public static class WriteParameterArrayByIdCommandFactoryExtensions
    {
        [Obsolete("Use myPiccoloProtocol.Services.Programming.Lpi.SetParameterArrayByIdV1 instead.")]
        public static IPiccoloCommand<INullResponse> CreateWriteParametersByIdAsByteArrayCommand(this IWriteParameterArrayByIdCommandFactory factory, UInt16 contextId, UInt16 parameterId, UInt16 elementIndex, IReadOnlyCollection<byte> elementValues)
        {
            // The count is cast to UInt16, so in the default unchecked context a collection of
            // more than 65535 values wraps; for example, 65536 values give a count of 0. This
            // count also sets how many definitions are built below and the count sent in the
            // command.
            var elementCount = (UInt16) Enumerable.Count(elementValues);
            // Builds one 8-bit byte definition per value, each differing only in its element
            // index, which runs upward from elementIndex. For example, elementIndex 4 with three
            // values gives indices 4, 5 and 6. Range takes int arguments, so the UInt16 values
            // widen without loss.
            var definitions = Enumerable.Range(elementIndex, elementCount).Select<int, IElementDefinition>(index => new ByteElementDefinition(0, 0, 0, index, 8, byte.MinValue, byte.MaxValue, false)).ToList();
            // Bytes are sent unsigned, 8 bits each, without zero padding. The start index and
            // element count passed here match the definitions built above.
            return factory.CreateCommand(contextId, parameterId, elementIndex, elementCount, padWithZeros: false, isSigned: false, floatConversion: 0, bitsPerElement: 8, elementValues: BitpackElementValues(elementValues, definitions));
        }

        [Obsolete("Use myPiccoloProtocol.Services.Programming.Lpi.SetParameterArrayByIdV1 instead.")]
        public static IPiccoloCommand<INullResponse> CreateWriteParametersByIdAsIntArrayCommand(this IWriteParameterArrayByIdCommandFactory factory, UInt16 contextId, UInt16 parameterId, UInt16 elementIndex, int bitsPerElement, IReadOnlyCollection<int> elementValues)
        {
            var elementCount = (UInt16) Enumerable.Count(elementValues);
            // Signed integers use the caller's bitsPerElement both in each definition (cast to
            // byte) and in the command, with the full int range as limits and isSigned true.
            var definitions = Enumerable.Range(elementIndex, elementCount).Select<int, IElementDefinition>(index => new IntegerElementDefinition(0, 0, 0, index, (byte) bitsPerElement, true, int.MinValue, int.MaxValue, false, false)).ToList();
            return factory.CreateCommand(contextId, parameterId, elementIndex, elementCount, padWithZeros: false, isSigned: true, floatConversion: 0, bitsPerElement: bitsPerElement, elementValues: BitpackElementValues(elementValues, definitions));
        }

        [Obsolete("Use myPiccoloProtocol.Services.Programming.Lpi.SetParameterArrayByIdV1 instead.")]
        public static IPiccoloCommand<INullResponse> CreateWriteParametersByIdAsUIntArrayCommand(this IWriteParameterArrayByIdCommandFactory factory, UInt16 contextId, UInt16 parameterId, UInt16 elementIndex, int bitsPerElement, IReadOnlyCollection<uint> elementValues)
        {
            var elementCount = (UInt16) Enumerable.Count(elementValues);
            // Same as the signed case, but with unsigned definitions over the full uint range and
            // isSigned false.
            var definitions = Enumerable.Range(elementIndex, elementCount).Select<int, IElementDefinition>(index => new UnsignedIntegerElementDefinition(0, 0, 0, index, (byte) bitsPerElement, uint.MinValue, uint.MaxValue, false)).ToList();
            return factory.CreateCommand(contextId, parameterId, elementIndex, elementCount, padWithZeros: false, isSigned: false, floatConversion: 0, bitsPerElement: bitsPerElement, elementValues: BitpackElementValues(elementValues, definitions));
        }

        [Obsolete("Use myPiccoloProtocol.Services.Programming.Lpi.SetParameterArrayByIdV1 instead.")]
        public static IPiccoloCommand<INullResponse> CreateWriteParametersByIdAsDoubleArrayCommand(this IWriteParameterArrayByIdCommandFactory factory, UInt16 contextId, UInt16 parameterId, UInt16 elementIndex, int fractionalBitsPerElement, int bitsPerElement, IReadOnlyCollection<double> elementValues)
        {
            // Fixed-point layout: one sign bit, the caller's fractional bits, and whatever remains
            // of bitsPerElement as integer bits. For bitsPerElement 16 and
            // fractionalBitsPerElement 8, integerBits is 16 - (1 + 8) = 7.
            var signBits = 1;
            var integerBits = bitsPerElement - (signBits + fractionalBitsPerElement);

            var elementCount = (UInt16) Enumerable.Count(elementValues);
            var definitions = Enumerable.Range(elementIndex, elementCount).Select<int, IElementDefinition>(index => new DoubleElementDefinition(0, 0, 0, index, double.MinValue, double.MaxValue, (byte) signBits, (byte) integerBits, (byte) fractionalBitsPerElement, false)).ToList();
            // floatConversion is the negated fractional bit count, so the 16/8 example sends -8.
            // Doubles are always sent as signed.
            return factory.CreateCommand(contextId, parameterId, elementIndex, elementCount, padWithZeros: false, isSigned: true, floatConversion: fractionalBitsPerElement * -1, bitsPerElement: bitsPerElement, elementValues: BitpackElementValues(elementValues, definitions));
        }

        [Obsolete("Use myPiccoloProtocol.Services.Programming.Lpi.SetParameterArrayByIdV1 instead.")]
        public static IPiccoloCommand<INullResponse> CreateWriteParametersByIdAsBoolArrayCommand(this IWriteParameterArrayByIdCommandFactory factory, UInt16 contextId, UInt16 parameterId, UInt16 elementIndex, IReadOnlyCollection<bool> elementValues)
        {
            var elementCount = (UInt16) Enumerable.Count(elementValues);
            // Booleans pack one bit each, with every definition bounded 0 to 1.
            var definitions = Enumerable.Range(elementIndex, elementCount).Select<int, IElementDefinition>(index => new BooleanElementDefinition(0, 0, 0, index, 0, 1, false)).ToList();
            return factory.CreateCommand(contextId, parameterId, elementIndex, elementCount, padWithZeros: false, isSigned: false, floatConversion: 0, bitsPerElement: 1, elementValues: BitpackElementValues(elementValues, definitions));
        }

        [Obsolete("Use myPiccoloProtocol.Services.Programming.Lpi.SetParameterArrayByIdV1 instead.")]
        public static IPiccoloCommand<INullResponse> CreateWriteParametersByIdAsDateTimeOffsetArrayCommand(this IWriteParameterArrayByIdCommandFactory factory, UInt16 contextId, UInt16 parameterId, UInt16 elementIndex, IReadOnlyCollection<DateTimeOffset> elementValues)
        {
            var elementCount = (UInt16) Enumerable.Count(elementValues);
            var definitions = Enumerable.Range(elementIndex, elementCount).Select<int, IElementDefinition>(index => new DateTimeElementDefinition(0, 0, 0, index, false)).ToList();
            // The date-time definition takes no width argument, so the 32 bits per element are
            // fixed here at the call.
            return factory.CreateCommand(contextId, parameterId, elementIndex, elementCount, padWithZeros: false, isSigned: false, floatConversion: 0, bitsPerElement: 32, elementValues: BitpackElementValues(elementValues, definitions));
        }

        [Obsolete("Use myPiccoloProtocol.Services.Programming.Lpi.SetParameterArrayByIdV1 instead.")]
        public static IPiccoloCommand<INullResponse> CreateWriteParametersByIdAsStringCommand(this IWriteParameterArrayByIdCommandFactory factory, UInt16 contextId, UInt16 parameterId, string parameterValue)
        {
            // The element count is the number of UTF-16 chars in the string, not a byte count. A
            // null string makes Count throw.
            var elementCount = (UInt16) Enumerable.Count(parameterValue);
            // String elements always start at index 0, unlike the array writers, which take a
            // start index from the caller.
            var definitions = Enumerable.Range(0, elementCount).Select<int, IElementDefinition>(index => new Utf8ElementDefinition(0, 0, 0, index, 8, byte.MinValue, byte.MaxValue, false)).ToList();
            // Each char becomes a one-character string value for its Utf8 definition. Only the
            // string writers pass padWithZeros as true.
            return factory.CreateCommand(contextId, parameterId, 0, elementCount, padWithZeros: true, isSigned: false, floatConversion: 0, bitsPerElement: 8, elementValues: BitpackElementValues(Enumerable.Select(parameterValue, e => char.ToString(e)).ToList(), definitions));
        }

        /// <summary>
        /// The Try variants repeat the matching writer above step for step, but call
        /// CreateTryCommand, whose command yields an LpiErrorCode instead of a null response.
        /// </summary>
        [Obsolete("Use myPiccoloProtocol.Services.Programming.Lpi.SetParameterArrayByIdV1 instead.")]
        public static IPiccoloCommand<LpiErrorCode> CreateTryWriteParametersByIdAsByteArrayCommand(this IWriteParameterArrayByIdCommandFactory factory, UInt16 contextId, UInt16 parameterId, UInt16 elementIndex, IReadOnlyCollection<byte> elementValues)
        {
            var elementCount = (UInt16) Enumerable.Count(elementValues);
            var definitions = Enumerable.Range(elementIndex, elementCount).Select<int, IElementDefinition>(index => new ByteElementDefinition(0, 0, 0, index, 8, byte.MinValue, byte.MaxValue, false)).ToList();
            return factory.CreateTryCommand(contextId, parameterId, elementIndex, elementCount, padWithZeros: false, isSigned: false, floatConversion: 0, bitsPerElement: 8, elementValues: BitpackElementValues(elementValues, definitions));
        }

        [Obsolete("Use myPiccoloProtocol.Services.Programming.Lpi.SetParameterArrayByIdV1 instead.")]
        public static IPiccoloCommand<LpiErrorCode> CreateTryWriteParametersByIdAsIntArrayCommand(this IWriteParameterArrayByIdCommandFactory factory, UInt16 contextId, UInt16 parameterId, UInt16 elementIndex, int bitsPerElement, IReadOnlyCollection<int> elementValues)
        {
            var elementCount = (UInt16) Enumerable.Count(elementValues);
            var definitions = Enumerable.Range(elementIndex, elementCount).Select<int, IElementDefinition>(index => new IntegerElementDefinition(0, 0, 0, index, (byte) bitsPerElement, true, int.MinValue, int.MaxValue, false, false)).ToList();
            return factory.CreateTryCommand(contextId, parameterId, elementIndex, elementCount, padWithZeros: false, isSigned: true, floatConversion: 0, bitsPerElement: bitsPerElement, elementValues: BitpackElementValues(elementValues, definitions));
        }

        [Obsolete("Use myPiccoloProtocol.Services.Programming.Lpi.SetParameterArrayByIdV1 instead.")]
        public static IPiccoloCommand<LpiErrorCode> CreateTryWriteParametersByIdAsUIntArrayCommand(this IWriteParameterArrayByIdCommandFactory factory, UInt16 contextId, UInt16 parameterId, UInt16 elementIndex, int bitsPerElement, IReadOnlyCollection<uint> elementValues)
        {
            var elementCount = (UInt16) Enumerable.Count(elementValues);
            var definitions = Enumerable.Range(elementIndex, elementCount).Select<int, IElementDefinition>(index => new UnsignedIntegerElementDefinition(0, 0, 0, index, (byte) bitsPerElement, uint.MinValue, uint.MaxValue, false)).ToList();
            return factory.CreateTryCommand(contextId, parameterId, elementIndex, elementCount, padWithZeros: false, isSigned: false, floatConversion: 0, bitsPerElement: bitsPerElement, elementValues: BitpackElementValues(elementValues, definitions));
        }

        [Obsolete("Use myPiccoloProtocol.Services.Programming.Lpi.SetParameterArrayByIdV1 instead.")]
        public static IPiccoloCommand<LpiErrorCode> CreateTryWriteParametersByIdAsDoubleArrayCommand(this IWriteParameterArrayByIdCommandFactory factory, UInt16 contextId, UInt16 parameterId, UInt16 elementIndex, int fractionalBitsPerElement, int bitsPerElement, IReadOnlyCollection<double> elementValues)
        {
            var signBits = 1;
            // Same sign, integer and fractional split as the non-Try double writer, e.g. 16 bits
            // with 8 fractional gives 7 integer bits.
            var integerBits = bitsPerElement - (signBits + fractionalBitsPerElement);

            var elementCount = (UInt16) Enumerable.Count(elementValues);
            var definitions = Enumerable.Range(elementIndex, elementCount).Select<int, IElementDefinition>(index => new DoubleElementDefinition(0, 0, 0, index, double.MinValue, double.MaxValue, (byte) signBits, (byte) integerBits, (byte) fractionalBitsPerElement, false)).ToList();
            return factory.CreateTryCommand(contextId, parameterId, elementIndex, elementCount, padWithZeros: false, isSigned: true, floatConversion: fractionalBitsPerElement * -1, bitsPerElement: bitsPerElement, elementValues: BitpackElementValues(elementValues, definitions));
        }

        [Obsolete("Use myPiccoloProtocol.Services.Programming.Lpi.SetParameterArrayByIdV1 instead.")]
        public static IPiccoloCommand<LpiErrorCode> CreateTryWriteParametersByIdAsBoolArrayCommand(this IWriteParameterArrayByIdCommandFactory factory, UInt16 contextId, UInt16 parameterId, UInt16 elementIndex, IReadOnlyCollection<bool> elementValues)
        {
            var elementCount = (UInt16) Enumerable.Count(elementValues);
            var definitions = Enumerable.Range(elementIndex, elementCount).Select<int, IElementDefinition>(index => new BooleanElementDefinition(0, 0, 0, index, 0, 1, false)).ToList();
            return factory.CreateTryCommand(contextId, parameterId, elementIndex, elementCount, padWithZeros: false, isSigned: false, floatConversion: 0, bitsPerElement: 1, elementValues: BitpackElementValues(elementValues, definitions));
        }

        [Obsolete("Use myPiccoloProtocol.Services.Programming.Lpi.SetParameterArrayByIdV1 instead.")]
        public static IPiccoloCommand<LpiErrorCode> CreateTryWriteParametersByIdAsDateTimeOffsetArrayCommand(this IWriteParameterArrayByIdCommandFactory factory, UInt16 contextId, UInt16 parameterId, UInt16 elementIndex, IReadOnlyCollection<DateTimeOffset> elementValues)
        {
            var elementCount = (UInt16) Enumerable.Count(elementValues);
            var definitions = Enumerable.Range(elementIndex, elementCount).Select<int, IElementDefinition>(index => new DateTimeElementDefinition(0, 0, 0, index, false)).ToList();
            return factory.CreateTryCommand(contextId, parameterId, elementIndex, elementCount, padWithZeros: false, isSigned: false, floatConversion: 0, bitsPerElement: 32, elementValues: BitpackElementValues(elementValues, definitions));
        }

        [Obsolete("Use myPiccoloProtocol.Services.Programming.Lpi.SetParameterArrayByIdV1 instead.")]
        public static IPiccoloCommand<LpiErrorCode> CreateTryWriteParametersByIdAsStringCommand(this IWriteParameterArrayByIdCommandFactory factory, UInt16 contextId, UInt16 parameterId, string parameterValue)
        {
            var elementCount = (UInt16) Enumerable.Count(parameterValue);
            var definitions = Enumerable.Range(0, elementCount).Select<int, IElementDefinition>(index => new Utf8ElementDefinition(0, 0, 0, index, 8, byte.MinValue, byte.MaxValue, false)).ToList();
            // As in the non-Try string writer, padding is on and elements start at index 0.
            return factory.CreateTryCommand(contextId, parameterId, 0, elementCount, padWithZeros: true, isSigned: false, floatConversion: 0, bitsPerElement: 8, elementValues: BitpackElementValues(Enumerable.Select(parameterValue, e => char.ToString(e)).ToList(), definitions));
        }

        /// <summary>
        /// Packs the values with the non-compressed codec. The value at position i is keyed by the
        /// definition at position i, so elementDefinitions must hold at least as many entries as
        /// elementValues.
        /// </summary>
        private static IReadOnlyCollection<byte> BitpackElementValues<T>(IReadOnlyCollection<T> elementValues, IList<IElementDefinition> elementDefinitions)
        {
            // A new codec is created on every call, using the common logger.
            var parameterCodec = new NonCompressedLogicalParameterCodec((Common.Logging.Logger) Common.Logging.Logger.Common());
            var definitionIndex = 0;
            // The key selector captures definitionIndex and increments it as ToDictionary walks
            // the values in order; this is what ties each value to its definition. Values are
            // boxed to object so that values of any element type fit one dictionary. A definition
            // key equal to an earlier one would make ToDictionary throw.
            var values = elementValues.Select(val => (object) val).ToDictionary(x => elementDefinitions[definitionIndex++]);
            var packedData = parameterCodec.EncodeParameters(values);
            // EncodeParameters returns a tuple; only its first item, the packed bytes, is
            // returned.
            return packedData.Item1;
        }
    }
}
