/*
 * Builds and sends "set parameter array by ID" commands. Each typed helper turns its values into a
 * list of element definitions with positions and bit widths. BitpackElementValues then packs the
 * values into bytes with NonCompressedLogicalParameterCodec. The helper forwards those bytes and
 * their layout fields (element count, padding, signedness, float conversion, bits per element) to
 * the internal command. The result is wrapped in one of two adapters: one throws when the device
 * reports an error, the other hands the error code back to the caller. The Set...Async methods
 * build the matching non-Try command and run it through the command processor.
 */
using PRINOZO.Common.Logging;
using PRINOZO.Common.Parameters.LogicalDefinitions;
using PRINOZO.FCP.Protocols.Piccolo.Commands;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace PRINOZO.FCP.Protocols.Piccolo.Generated
{
    internal class LpiSetParameterArrayByIdV1Command : ILpiSetParameterArrayByIdV1Command
    {
        private readonly IInternalLpiSetParameterArrayByIdV1Command _internalCommand;
        private readonly IPiccoloCommandProcessor _commandProcessor;
        private readonly ICategorizedLogger _logger;

        public LpiSetParameterArrayByIdV1Command(IInternalLpiSetParameterArrayByIdV1Command internalCommand, IPiccoloCommandProcessor commandProcessor, ICategorizedLogger logger)
        {
            _internalCommand = internalCommand;
            _commandProcessor = commandProcessor;
            _logger = logger;
        }

        public bool IsSupported => _internalCommand.IsSupported;

        /// <summary>
        /// Builds the raw form of the command. elementValues must already be packed, because this
        /// method forwards the bytes unchanged and does no bit packing itself. floatConversion and
        /// bitsPerElement are narrowed to the SByte and Byte types the internal command takes.
        /// </summary>
        public IPiccoloCommand<INullResponse> CreateCommand(UInt16 contextId, UInt16 parameterId, UInt16 elementIndex, UInt16 numberOfElements, bool padWithZeros, bool isSigned, Int32 floatConversion, Int32 bitsPerElement, IReadOnlyList<byte> elementValues)
        {
            return new WrappedCommandWithNullResponse(_internalCommand.CreateCommand(contextId, parameterId, elementIndex, numberOfElements, padWithZeros, isSigned, (SByte)floatConversion, (Byte)bitsPerElement, elementValues));
        }
        /// <summary>
        /// Uses the same encoding as CreateCommand, but the wrapper returns the device's error code
        /// instead of throwing on an error.
        /// </summary>
        public IPiccoloCommand<LpiErrorCodes> CreateTryCommand(UInt16 contextId, UInt16 parameterId, UInt16 elementIndex, UInt16 numberOfElements, bool padWithZeros, bool isSigned, Int32 floatConversion, Int32 bitsPerElement, IReadOnlyList<byte> elementValues)
        {
            return new WrappedCommandWithErrorCodeResponse(_internalCommand.CreateCommand(contextId, parameterId, elementIndex, numberOfElements, padWithZeros, isSigned, (SByte)floatConversion, (Byte)bitsPerElement, elementValues));
        }
        /// <summary>
        /// Sends the bytes as they are: one element per byte, unsigned, no float conversion, 8 bits
        /// each. For example, three bytes give numberOfElements 3.
        /// </summary>
        public IPiccoloCommand<INullResponse> CreateWriteParametersByIdAsByteArrayCommand(UInt16 contextId, UInt16 parameterId, UInt16 elementIndex, IReadOnlyList<Byte> elementValues)
        {
            return new WrappedCommandWithNullResponse(_internalCommand.CreateCommand(contextId, parameterId, elementIndex, (UInt16)(elementValues.Count), false, false, 0, 8, elementValues));
        }

        /// <summary>
        /// Signed integers are packed at bitsPerElement bits each. isSigned is true here, and every
        /// definition allows the full Int32 range.
        /// </summary>
        public IPiccoloCommand<INullResponse> CreateWriteParametersByIdAsIntArrayCommand(UInt16 contextId, UInt16 parameterId, UInt16 elementIndex, Int32 bitsPerElement, IReadOnlyList<Int32> elementValues)
        {
            var numberOfElements = (UInt16)(elementValues.Count);

            // Enumerable.Range yields the positions elementIndex through elementIndex + count - 1.
            // For example, elementIndex 5 with three values gives 5, 6 and 7. BitpackElementValues
            // pairs these definitions with the values by order.
            var elementDefinitions = Enumerable.Range(elementIndex, numberOfElements)
                .Select(index => (IElementDefinition)new IntegerElementDefinition(0, 0, 0, index, (byte)bitsPerElement, true, Int32.MinValue, Int32.MaxValue, false, false)).ToList();

            return new WrappedCommandWithNullResponse(_internalCommand.CreateCommand(contextId, parameterId, elementIndex, numberOfElements, false, true, 0, (byte)bitsPerElement, BitpackElementValues<Int32>(elementValues, elementDefinitions)));

        }

        /// <summary>
        /// Same as the Int32 variant, except that the definitions are unsigned with a range of 0 to
        /// UInt32.MaxValue and isSigned is false.
        /// </summary>
        public IPiccoloCommand<INullResponse> CreateWriteParametersByIdAsUIntArrayCommand(UInt16 contextId, UInt16 parameterId, UInt16 elementIndex, Int32 bitsPerElement, IReadOnlyList<UInt32> elementValues)
        {
            var numberOfElements = (UInt16)(elementValues.Count);

            var elementDefinitions = Enumerable.Range(elementIndex, numberOfElements)
                .Select(index => (IElementDefinition)new UnsignedIntegerElementDefinition(0, 0, 0, index, (byte)bitsPerElement, 0, UInt32.MaxValue, false))
                .ToList();

            return new WrappedCommandWithNullResponse(_internalCommand.CreateCommand(contextId, parameterId, elementIndex, numberOfElements, false, false, 0, (byte)bitsPerElement, BitpackElementValues<UInt32>(elementValues, elementDefinitions)));

        }

        /// <summary>
        /// Writes doubles as fixed-point numbers. bitsPerElement is split into one sign bit,
        /// fractionalBitsPerElement fraction bits and whatever is left as integer bits.
        /// </summary>
        public IPiccoloCommand<INullResponse> CreateWriteParametersByIdAsDoubleArrayCommand(UInt16 contextId, UInt16 parameterId, UInt16 elementIndex, Int32 fractionalBitsPerElement, Int32 bitsPerElement, IReadOnlyList<Double> elementValues)
        {
            int signBits = 1;
            // Example: bitsPerElement 16 with 8 fractional bits gives integerBits = 16 - (1 + 8) =
            // 7.
            int integerBits = bitsPerElement - (signBits + fractionalBitsPerElement);
            var numberOfElements = (UInt16)(elementValues.Count);

            var elementDefinitions = Enumerable.Range(elementIndex, numberOfElements)
                .Select(index => (IElementDefinition)new DoubleElementDefinition(0, 0, 0, index, Double.MinValue, Double.MaxValue, (byte)signBits, (byte)integerBits, (byte)fractionalBitsPerElement, false) ).ToList();

            // The float-conversion field carries the negated fractional bit count, so 8 fractional
            // bits are sent as -8.
            return new WrappedCommandWithNullResponse(_internalCommand.CreateCommand(contextId, parameterId, elementIndex, numberOfElements, false, true, (SByte)(fractionalBitsPerElement * -1), (byte)bitsPerElement, BitpackElementValues<Double>(elementValues, elementDefinitions)));
        }

        /// <summary>
        /// Each bool is one bit wide, and its definition allows only the values 0 and 1.
        /// </summary>
        public IPiccoloCommand<INullResponse> CreateWriteParametersByIdAsBoolArrayCommand(UInt16 contextId, UInt16 parameterId, UInt16 elementIndex, IReadOnlyList<Boolean> elementValues)
        {
            var numberOfElements = (UInt16)(elementValues.Count);

            var elementDefinitions = Enumerable.Range(elementIndex, numberOfElements)
                .Select(index => (IElementDefinition)new BooleanElementDefinition(0, 0, 0, index, 0, 1, false)).ToList();

            return new WrappedCommandWithNullResponse(_internalCommand.CreateCommand(contextId, parameterId, elementIndex, numberOfElements, false, false, 0, 1, BitpackElementValues<Boolean>(elementValues, elementDefinitions)));
        }

        /// <summary>
        /// Every DateTimeOffset goes on the wire as a 32-bit element. No width parameter is offered
        /// for this type.
        /// </summary>
        public IPiccoloCommand<INullResponse> CreateWriteParametersByIdAsDateTimeOffsetArrayCommand(UInt16 contextId, UInt16 parameterId, UInt16 elementIndex, IReadOnlyList<DateTimeOffset> elementValues)
        {
            var numberOfElements = (UInt16)(elementValues.Count);

            var elementDefinitions = Enumerable.Range(elementIndex, numberOfElements)
                .Select(index => (IElementDefinition)new DateTimeElementDefinition(0, 0, 0, index, false)).ToList();

            return new WrappedCommandWithNullResponse(_internalCommand.CreateCommand(contextId, parameterId, elementIndex, numberOfElements, false, false, 0, 32, BitpackElementValues<DateTimeOffset>(elementValues, elementDefinitions)));
        }

        /// <summary>
        /// Writes a string with one 8-bit element per UTF-16 char, always starting at element 0,
        /// with padWithZeros set. For example, "AB" gives two elements and 16 bits of data.
        /// </summary>
        public IPiccoloCommand<INullResponse> CreateWriteParametersByIdAsStringCommand(UInt16 contextId, UInt16 parameterId, String parameterValue)
        {
            var numberOfElements = (UInt16)(parameterValue.Length);

            var elementDefinitions = Enumerable.Range(0, numberOfElements)
                .Select(index => (IElementDefinition)new Utf8ElementDefinition(0, 0, 0, index, 8, 0, 255, false)).ToList();

            // Each char becomes its own one-character string, so the values line up one to one
            // with the per-char definitions.
            var elements = parameterValue.Select(x => x.ToString()).ToList<string>();

            return new WrappedCommandWithNullResponse(_internalCommand.CreateCommand(contextId, parameterId, 0, numberOfElements, true, false, 0, 8, BitpackElementValues<String>(elements, elementDefinitions)));
        }

        /// <summary>
        /// Packs the values in order against their definitions and returns only the byte list from
        /// the codec's result; the other tuple items are dropped. The number of values must match
        /// the number of definitions.
        /// </summary>
        private static IReadOnlyList<byte> BitpackElementValues<T>(IEnumerable<T> elementValues, IReadOnlyList<IElementDefinition> elementDefinitions)
        {
            // A new codec is created on every call, using the common logger.
            var packer = new NonCompressedLogicalParameterCodec((Logger)Logger.Common());

            int definitionIndex = 0;
            // The key selector reads and increments a captured counter. This pairs the first value
            // with definitions[0], the second with definitions[1], and so on, because ToDictionary
            // runs the selector once per element in sequence order. If there are more values than
            // definitions, the index runs past the end of the definition list.
            var dictionary = elementValues.Select(val => (object)val).ToDictionary(x => elementDefinitions[definitionIndex++]);


            // The codec receives a dictionary keyed by element definition, holding each element's
            // value as an object.
            var results = packer.EncodeParameters(dictionary);

            return results.Item1;
        }

        /// <summary>
        /// Each Set...Async method builds its command with the matching non-Try Create method and
        /// awaits the processor on it. Device errors are raised by the wrapper's DecodeResponse
        /// rather than returned.
        /// </summary>
        public Task<INullResponse> SetParametersByIdAsByteArrayAsync(UInt16 contextId, UInt16 parameterId, UInt16 elementIndex, IReadOnlyList<Byte> elementValues)
        {
            // No cancellation token is passed here, unlike the cookie command.
            return _commandProcessor.ExecuteCommandAsync(CreateWriteParametersByIdAsByteArrayCommand(contextId, parameterId, elementIndex, elementValues));
        }

        public Task<INullResponse> SetParametersByIdAsIntArrayAsync(UInt16 contextId, UInt16 parameterId, UInt16 elementIndex, Int32 bitsPerElement, IReadOnlyList<Int32> elementValues)
        {
            return _commandProcessor.ExecuteCommandAsync(CreateWriteParametersByIdAsIntArrayCommand(contextId, parameterId, elementIndex, bitsPerElement, elementValues));
        }

        public Task<INullResponse> SetParametersByIdAsUIntArrayAsync(UInt16 contextId, UInt16 parameterId, UInt16 elementIndex, Int32 bitsPerElement, IReadOnlyList<UInt32> elementValues)
        {
            return _commandProcessor.ExecuteCommandAsync(CreateWriteParametersByIdAsUIntArrayCommand(contextId, parameterId, elementIndex, bitsPerElement, elementValues));
        }

        public Task<INullResponse> SetParametersByIdAsDoubleArrayAsync(UInt16 contextId, UInt16 parameterId, UInt16 elementIndex, Int32 fractionalBitsPerElement, Int32 bitsPerElement, IReadOnlyList<Double> elementValues)
        {
            return _commandProcessor.ExecuteCommandAsync(CreateWriteParametersByIdAsDoubleArrayCommand(contextId, parameterId, elementIndex, fractionalBitsPerElement, bitsPerElement, elementValues));
        }

        public Task<INullResponse> SetParametersByIdAsBoolArrayAsync(UInt16 contextId, UInt16 parameterId, UInt16 elementIndex, IReadOnlyList<Boolean> elementValues)
        {
            return _commandProcessor.ExecuteCommandAsync(CreateWriteParametersByIdAsBoolArrayCommand(contextId, parameterId, elementIndex, elementValues));
        }

        public Task<INullResponse> SetParametersByIdAsDateTimeOffsetArrayAsync(UInt16 contextId, UInt16 parameterId, UInt16 elementIndex, IReadOnlyList<DateTimeOffset> elementValues)
        {
            return _commandProcessor.ExecuteCommandAsync(CreateWriteParametersByIdAsDateTimeOffsetArrayCommand(contextId, parameterId, elementIndex, elementValues));
        }

        public Task<INullResponse> SetParametersByIdAsStringAsync(UInt16 contextId, UInt16 parameterId, String parameterValue)
        {
            return _commandProcessor.ExecuteCommandAsync(CreateWriteParametersByIdAsStringCommand(contextId, parameterId, parameterValue));
        }

        /// <summary>
        /// The Try builders encode exactly like their non-Try counterparts above, but wrap the
        /// result so that decoding yields the LpiErrorCodes value instead of throwing.
        /// </summary>
        public IPiccoloCommand<LpiErrorCodes> CreateTryWriteParametersByIdAsByteArrayCommand(UInt16 contextId, UInt16 parameterId, UInt16 elementIndex, IReadOnlyList<Byte> elementValues)
        {
            return new WrappedCommandWithErrorCodeResponse(_internalCommand.CreateCommand(contextId, parameterId, elementIndex, (UInt16)(elementValues.Count), false, false, 0, 8, elementValues));
        }
        /// <summary>
        /// The signed layout and the full Int32 definition range match the non-Try integer builder.
        /// </summary>
        public IPiccoloCommand<LpiErrorCodes> CreateTryWriteParametersByIdAsIntArrayCommand(UInt16 contextId, UInt16 parameterId, UInt16 elementIndex, Int32 bitsPerElement, IReadOnlyList<Int32> elementValues)
        {
            var numberOfElements = (UInt16)(elementValues.Count);

            var elementDefinitions = Enumerable.Range(elementIndex, numberOfElements)
                .Select(index => (IElementDefinition)new IntegerElementDefinition(0, 0, 0, index, (byte)bitsPerElement, true, Int32.MinValue, Int32.MaxValue, false, false)).ToList();

            return new WrappedCommandWithErrorCodeResponse(_internalCommand.CreateCommand(contextId, parameterId, elementIndex, numberOfElements, false, true, 0, (byte)bitsPerElement, BitpackElementValues<Int32>(elementValues, elementDefinitions)));

        }

        public IPiccoloCommand<LpiErrorCodes> CreateTryWriteParametersByIdAsUIntArrayCommand(UInt16 contextId, UInt16 parameterId, UInt16 elementIndex, Int32 bitsPerElement, IReadOnlyList<UInt32> elementValues)
        {
            var numberOfElements = (UInt16)(elementValues.Count);

            // Each unsigned definition covers 0 to UInt32.MaxValue at bitsPerElement bits, and the
            // isSigned field stays false.
            var elementDefinitions = Enumerable.Range(elementIndex, numberOfElements)
                .Select(index => (IElementDefinition)new UnsignedIntegerElementDefinition(0, 0, 0, index, (byte)bitsPerElement, 0, UInt32.MaxValue, false))
                .ToList();

            return new WrappedCommandWithErrorCodeResponse(_internalCommand.CreateCommand(contextId, parameterId, elementIndex, numberOfElements, false, false, 0, (byte)bitsPerElement, BitpackElementValues<UInt32>(elementValues, elementDefinitions)));

        }

        public IPiccoloCommand<LpiErrorCodes> CreateTryWriteParametersByIdAsDoubleArrayCommand(UInt16 contextId, UInt16 parameterId, UInt16 elementIndex, Int32 fractionalBitsPerElement, Int32 bitsPerElement, IReadOnlyList<Double> elementValues)
        {
            int signBits = 1;
            // The split is the same as the non-Try double builder: one sign bit, the fraction
            // bits, and the rest as integer bits.
            int integerBits = bitsPerElement - (signBits + fractionalBitsPerElement);
            var numberOfElements = (UInt16)(elementValues.Count);

            var elementDefinitions = Enumerable.Range(elementIndex, numberOfElements)
                .Select(index => (IElementDefinition)new DoubleElementDefinition(0, 0, 0, index, Double.MinValue, Double.MaxValue, (byte)signBits, (byte)integerBits, (byte)fractionalBitsPerElement, false)).ToList();

            return new WrappedCommandWithErrorCodeResponse(_internalCommand.CreateCommand(contextId, parameterId, elementIndex, numberOfElements, false, true, (SByte)(fractionalBitsPerElement * -1), (byte)bitsPerElement, BitpackElementValues<Double>(elementValues, elementDefinitions)));
        }

        public IPiccoloCommand<LpiErrorCodes> CreateTryWriteParametersByIdAsBoolArrayCommand(UInt16 contextId, UInt16 parameterId, UInt16 elementIndex, IReadOnlyList<Boolean> elementValues)
        {
            var numberOfElements = (UInt16)(elementValues.Count);

            var elementDefinitions = Enumerable.Range(elementIndex, numberOfElements)
                .Select(index => (IElementDefinition)new BooleanElementDefinition(0, 0, 0, index, 0, 1, false)).ToList();

            return new WrappedCommandWithErrorCodeResponse(_internalCommand.CreateCommand(contextId, parameterId, elementIndex, numberOfElements, false, false, 0, 1, BitpackElementValues<Boolean>(elementValues, elementDefinitions)));
        }

        public IPiccoloCommand<LpiErrorCodes> CreateTryWriteParametersByIdAsDateTimeOffsetArrayCommand(UInt16 contextId, UInt16 parameterId, UInt16 elementIndex, IReadOnlyList<DateTimeOffset> elementValues)
        {
            var numberOfElements = (UInt16)(elementValues.Count);

            var elementDefinitions = Enumerable.Range(elementIndex, numberOfElements)
                .Select(index => (IElementDefinition)new DateTimeElementDefinition(0, 0, 0, index, false)).ToList();

            return new WrappedCommandWithErrorCodeResponse(_internalCommand.CreateCommand(contextId, parameterId, elementIndex, numberOfElements, false, false, 0, 32, BitpackElementValues<DateTimeOffset>(elementValues, elementDefinitions)));
        }

        public IPiccoloCommand<LpiErrorCodes> CreateTryWriteParametersByIdAsStringCommand(UInt16 contextId, UInt16 parameterId, String parameterValue)
        {
            var numberOfElements = (UInt16)(parameterValue.Length);

            // String positions start at 0 whatever the caller wants, because this builder has no
            // elementIndex parameter.
            var elementDefinitions = Enumerable.Range(0, numberOfElements)
                .Select(index => (IElementDefinition)new Utf8ElementDefinition(0, 0, 0, index, 8, 0, 255, false)).ToList();

            var elements = parameterValue.Select(x => x.ToString()).ToList<string>();

            return new WrappedCommandWithErrorCodeResponse(_internalCommand.CreateCommand(contextId, parameterId, 0, numberOfElements, true, false, 0, 8, BitpackElementValues<String>(elements, elementDefinitions)));
        }

        /// <summary>
        /// Adapter that makes the internal command look like a command with no response. Service,
        /// the programming-lock flag and the command bytes pass through unchanged.
        /// </summary>
        private class WrappedCommandWithNullResponse : IPiccoloCommand<INullResponse>
        {
            private readonly IPiccoloCommand<IInternalLpiSetParameterArrayByIdV1Response> _internalCommand;

            public WrappedCommandWithNullResponse(IPiccoloCommand<IInternalLpiSetParameterArrayByIdV1Response> internalCommand)
            {
                _internalCommand = internalCommand;
            }

            public INullResponse DecodeResponse(ArraySegment<byte> responseFromAid, out ArraySegment<byte> remainingBytes)
            {
                var response = _internalCommand.DecodeResponse(responseFromAid, out remainingBytes);
                // Throws only when the Error flag is set and the code is not Success. A set flag
                // together with a Success code does not throw.
                if ((response.Error) && (response.ErrorCode != LpiErrorCodes.Success))
                {
                    throw new InvalidOperationException(FormattableString.Invariant($"The command resulted in an error: {response.ErrorCode}"));
                }
                // On success, the caller always receives null as the INullResponse.
                return null;
            }

            public PiccoloServiceType Service => _internalCommand.Service;

            public bool IsProgrammingLockRequired => _internalCommand.IsProgrammingLockRequired;

            public IReadOnlyList<byte> CommandBytes => _internalCommand.CommandBytes;
        }

        /// <summary>
        /// Adapter that turns the response into its error code, leaving the caller to decide what a
        /// failure means.
        /// </summary>
        private class WrappedCommandWithErrorCodeResponse : IPiccoloCommand<LpiErrorCodes>
        {
            private readonly IPiccoloCommand<IInternalLpiSetParameterArrayByIdV1Response> _internalCommand;

            public WrappedCommandWithErrorCodeResponse(IPiccoloCommand<IInternalLpiSetParameterArrayByIdV1Response> internalCommand)
            {
                _internalCommand = internalCommand;
            }

            public LpiErrorCodes DecodeResponse(ArraySegment<byte> responseFromAid, out ArraySegment<byte> remainingBytes)
            {
                // Returns ErrorCode whatever the Error flag says, and never throws on a device
                // error.
                return _internalCommand.DecodeResponse(responseFromAid, out remainingBytes).ErrorCode;
            }

            public PiccoloServiceType Service => _internalCommand.Service;

            public bool IsProgrammingLockRequired => _internalCommand.IsProgrammingLockRequired;

            public IReadOnlyList<byte> CommandBytes => _internalCommand.CommandBytes;
        }
    }
}
