/*
 * Packs a parameter value into the one 32-bit word that the internal set-parameter-by-id command
 * carries, alongside a context id, a parameter id, a signedness flag and a signed 8-bit conversion
 * code, then wraps that command for the command processor. Typed builders for byte, int, uint,
 * double, bool and DateTimeOffset choose the flags and encode the value, several of them as
 * big-endian bytes that CreateCommand or CreateTryCommand pad and reassemble. Each builder comes
 * in two forms: the plain form wraps the command so decoding throws on a non-Success error code,
 * while the Try form returns that code instead.
 */
using System.Collections.Generic;
using PRINOZO.FCP.Protocols.Piccolo.Commands;
using System;
using System.Threading.Tasks;
using PRINOZO.Common.Extensions.System;
using System.Linq;


namespace PRINOZO.FCP.Protocols.Piccolo.Generated
{
    internal class LpiSetParameterByIdV1Command : ILpiSetParameterByIdV1Command, IIsSupportedCommand
    {
        /// <summary>
        /// Produces the raw command from the packed 32-bit word; every builder here ends in its
        /// CreateCommand, directly for byte, uint and bool values and through CreateCommand or
        /// CreateTryCommand for the rest.
        /// </summary>
        private readonly IInternalLpiSetParameterByIdV1Command _internalCommand;
        /// <summary>
        /// Receives each wrapped command; nothing in this class sends bytes itself, so how a
        /// response is treated is decided by the wrapper the builder chose.
        /// </summary>
        private readonly IPiccoloCommandProcessor _commandProcessor;

        /// <summary>
        /// Both dependencies are stored without null checks, so a null argument only shows up when
        /// a command is built or executed.
        /// </summary>
        public LpiSetParameterByIdV1Command(IInternalLpiSetParameterByIdV1Command internalCommand, IPiccoloCommandProcessor commandProcessor)
        {
            _internalCommand = internalCommand;
            _commandProcessor = commandProcessor;
        }

        /// <inheritdoc cref="IInternalGetParameterV1Command.IsSupported"/>
        public bool IsSupported => _internalCommand.IsSupported;

        /// <summary>
        /// Sets a parameter value by its identifier (Short Address/First Key).
        /// </summary>
        /// <remarks>
        /// Most aids modern implement the context identifiers as three-byte compound numbers.
        /// The first byte is the context (i.e. MRP.CF, MRP.CH, etc). The second and third bytes
        /// represent the fixed or context-local identifier for the parameter. The identifier
        /// has the following semantics:
        /// <list type="bullet">
        /// <item>
        /// If the context is Fixed, use ContextId.Fixed (LSB first) as the contextId in this method,
        /// along with a parameterId less than 0xF000.
        /// </item>
        /// <item>
        /// Otherwise, if the context is Repeated, use the input parameter 
        /// contextId as the Repeated Parameter Block (RPB) in this method, along with a parameterId
        /// less than 0xF000.
        /// </item>
        /// <item>
        /// Otherwise, use as much from the top-most input parameter contextId as the model needs.
        /// For example, if the model is mrp.cf.54, the top-most input parameter shall be
        /// ContextId.MicroRepeatedParameterBlockBasedControlFilter. Use the contextId
        /// ParameterContext.MicroRepeatedParameterBlockBasedControlFilter, followed by the desired
        /// repeated parameter, context local parameter, or ContextId.LocalParameterBlock.
        /// </item>
        /// </list>
        /// If the provided parameterValue is less than 4 bytes long, zeroes shall be inserted into
        /// the value as many times as necessary to pad it to four bytes long.
        /// 
        /// Parameter values are made up of 4-byte words. The type of data to be set into a word is
        /// generally either an unsigned numeric, signed numeric, boolean, or floating point
        /// numeric. However, the hardware lacks native support for floating point numerics.
        /// Therefore, this command specifies the conversion to be applied to the value provided
        /// via a signed integer, referred to as floatConversion. If the floatConversion is 0,
        /// the parameterValue's bytes shall be transmitted verbatim. Otherwise it represents
        /// the total number of fractional bits to be encoded within the parameterValue. A
        /// floatConversion of -2 means that the value provided in parameterValue shall be
        /// scaled by 2^2 (4) bits, and the resulting parameter transmitted. The signedness
        /// of the parameter is transmitted not as a numeric conversion, but as a separate
        /// parameter to this command, isSigned.
        /// </remarks>
        /// <param name="contextId">
        /// The context for the desired parameter to be set.
        /// </param>
        /// <param name="parameterId">
        /// The identifier for the desired parameter within the parameterContext.
        /// </param>
        /// <param name="isSigned">
        /// Defines the signedness of the parameter.
        /// </param>
        /// <param name="floatConversion">
        /// Defines the type conversion to be performed by the parameter being
        /// set. Positive values imply the type is an unsigned integer.
        /// A negative value implies a fractional representation as a signed
        /// two's complement. A value of 0 implies that no conversion shall
        /// be performed.
        /// </param>
        /// <param name="parameterValue">
        /// The parameter value as provided by the caller.
        /// </param>
        public Task SetParameterByIdAsync(
            ushort contextId,
            ushort parameterId,
            bool isSigned,
            int floatConversion,
            IReadOnlyList<byte> parameterValue)
        {
            // Decoding a rejected write throws InvalidOperationException from the wrapper, so the
            // task carries no value; use TrySetParameterByIdAsync when the error code should be
            // inspected instead.
            return _commandProcessor.ExecuteCommandAsync(
                CreateCommand(contextId, parameterId, isSigned, floatConversion, parameterValue));
        }
        
        /// <summary>
        /// The byte is widened to a 32-bit unsigned word with no signedness and no conversion, e.g.
        /// 0x7F is sent as 0x0000007F.
        /// </summary>
        public Task SetParameterByIdAsByteAsync(
            ushort contextId,
            ushort parameterId,
            byte parameterValue)
        {
            return _commandProcessor.ExecuteCommandAsync(CreateWriteParameterByIdAsByteCommand(contextId, parameterId, parameterValue));
        }
        
        /// <summary>
        /// The int is encoded as its four bytes with the signed flag set, so -1 becomes the word
        /// 0xFFFFFFFF.
        /// </summary>
        public Task SetParameterByIdAsIntAsync(
            ushort contextId,
            ushort parameterId,
            int parameterValue)
        {
            return _commandProcessor.ExecuteCommandAsync(CreateWriteParameterByIdAsIntCommand(contextId, parameterId, parameterValue));
        }
        
        /// <summary>
        /// The uint is sent as the word itself with the signed flag cleared, so 0xFFFFFFFF stands
        /// for 4294967295 rather than -1.
        /// </summary>
        public Task SetParameterByIdAsUIntAsync(
            ushort contextId,
            ushort parameterId,
            uint parameterValue)
        {
            return _commandProcessor.ExecuteCommandAsync(CreateWriteParameterByIdAsUIntCommand(contextId, parameterId, parameterValue));
        }
        
        /// <summary>
        /// numberOfFractionalBits selects fixed-point scaling;
        /// CreateSetParameterByIdAsDoubleCommand shows how the value is scaled and how the
        /// conversion code is formed.
        /// </summary>
        public Task SetParameterByIdAsDoubleAsync(
            ushort contextId,
            ushort parameterId,
            ushort numberOfFractionalBits,
            double parameterValue)
        {
            return _commandProcessor.ExecuteCommandAsync(CreateWriteParameterByIdAsDoubleCommand(contextId, parameterId, numberOfFractionalBits, parameterValue));
        }
        
        public Task SetParameterByIdAsBoolAsync(
            ushort contextId,
            ushort parameterId,
            bool parameterValue)
        {
            return _commandProcessor.ExecuteCommandAsync(CreateWriteParameterByIdAsBoolCommand(contextId, parameterId, parameterValue));
        }
        
        /// <summary>
        /// Sends the time as unsigned seconds counted from the fixed epoch set in
        /// CreateSetParameterByIdAsDateTimeOffsetCommand.
        /// </summary>
        public Task SetParameterByIdAsDateTimeOffsetAsync(
            ushort contextId,
            ushort parameterId,
            DateTimeOffset parameterValue)
        {
            return _commandProcessor.ExecuteCommandAsync(CreateWriteParameterByIdAsDateTimeOffsetCommand(contextId, parameterId, parameterValue));
        }
        
        /// <summary>
        /// Builds the same wire command as SetParameterByIdAsync, but the wrapper returns the
        /// device's error code, including Success, instead of throwing, so the caller decides what
        /// a failed write means.
        /// </summary>
        public Task<LpiErrorCodes> TrySetParameterByIdAsync(
            ushort contextId,
            ushort parameterId,
            bool isSigned,
            int floatConversion,
            IReadOnlyList<byte> parameterValue)
        {
            return _commandProcessor.ExecuteCommandAsync(
                CreateTryCommand(contextId, parameterId, isSigned, floatConversion, parameterValue));
        }

        /// <summary>
        /// The TrySet*As* methods mirror the Set*As* methods one for one, encoding the value
        /// identically and differing only in returning LpiErrorCodes.
        /// </summary>
        public Task<LpiErrorCodes> TrySetParameterByIdAsByteAsync(
            ushort contextId,
            ushort parameterId,
            byte parameterValue)
        {
            return _commandProcessor.ExecuteCommandAsync(CreateTryWriteParameterByIdAsByteCommand(contextId, parameterId, parameterValue));
        }
        
        public Task<LpiErrorCodes> TrySetParameterByIdAsIntAsync(
            ushort contextId,
            ushort parameterId,
            int parameterValue)
        {
            return _commandProcessor.ExecuteCommandAsync(CreateTryWriteParameterByIdAsIntCommand(contextId, parameterId, parameterValue));
        }
        
        public Task<LpiErrorCodes> TrySetParameterByIdAsUIntAsync(
            ushort contextId,
            ushort parameterId,
            uint parameterValue)
        {
            return _commandProcessor.ExecuteCommandAsync(CreateTryWriteParameterByIdAsUIntCommand(contextId, parameterId, parameterValue));
        }
        
        public Task<LpiErrorCodes> TrySetParameterByIdAsDoubleAsync(
            ushort contextId,
            ushort parameterId,
            ushort numberOfFractionalBits,
            double parameterValue)
        {
            return _commandProcessor.ExecuteCommandAsync(CreateTryWriteParameterByIdAsDoubleCommand(contextId, parameterId, numberOfFractionalBits, parameterValue));
        }
        
        public Task<LpiErrorCodes> TrySetParameterByIdAsBoolAsync(
            ushort contextId,
            ushort parameterId,
            bool parameterValue)
        {
            return _commandProcessor.ExecuteCommandAsync(CreateTryWriteParameterByIdAsBoolCommand(contextId, parameterId, parameterValue));
        }
        
        public Task<LpiErrorCodes> TrySetParameterByIdAsDateTimeOffsetAsync(
            ushort contextId,
            ushort parameterId,
            DateTimeOffset parameterValue)
        {
            return _commandProcessor.ExecuteCommandAsync(CreateTryWriteParameterByIdAsDateTimeOffsetCommand(contextId, parameterId, parameterValue));
        }
        
        /// <inheritdoc cref="SetParameterByIdAsync" />
        public IPiccoloCommand<INullResponse> CreateCommand(
            ushort contextId,
            ushort parameterId,
            bool isSigned,
            int floatConversion,
            IReadOnlyList<byte> parameterValue)
        {
            // The device word is four bytes, so shorter values are padded: [0x12, 0x34] becomes
            // [0x00, 0x00, 0x12, 0x34], which reads back big-endian as 0x00001234, the same
            // number. A null list fails here on Count; lists of four or more bytes are used as
            // given.
            if (parameterValue.Count < 4)
            {
                // Copying into a new list leaves the caller's list unchanged while zeros are
                // added.
                var newParameterValue = new List<byte>(parameterValue);
                while (newParameterValue.Count < 4)
                {
                    // Zeros go in front rather than at the end because the word is read
                    // big-endian; appending would shift the value, e.g. [0x01] would become
                    // 0x01000000 instead of 0x00000001.
                    newParameterValue.Insert(0, 0);
                }

                parameterValue = newParameterValue;
            }

            // unchecked keeps only the low 8 bits of floatConversion: -8 stays -8, while 200
            // becomes -56 and 256 becomes 0. The value bytes are read from index 0 as a big-endian
            // word.
            return new WrappedCommandReturnsNull(_internalCommand.CreateCommand(
                                                     contextId,
                                                     parameterId,
                                                     isSigned,
                                                     unchecked((sbyte)floatConversion),
                                                     parameterValue.GetUInt32(
                                                         byteIndex: 0, 
                                                         isBigEndian: true)));
        }

        /// <inheritdoc cref="SetParameterByIdAsync" />
        public IPiccoloCommand<LpiErrorCodes> CreateTryCommand(
            ushort contextId,
            ushort parameterId,
            bool isSigned,
            int floatConversion,
            IReadOnlyList<byte> parameterValue)
        {
            // Same padding as CreateCommand; the typed Try builders rely on it to send the same
            // word as their non-Try counterparts, so the two must stay in step.
            if (parameterValue.Count < 4)
            {
                var newParameterValue = new List<byte>(parameterValue);
                while (newParameterValue.Count < 4)
                {
                    newParameterValue.Insert(0, 0);
                }

                parameterValue = newParameterValue;
            }

            // Only the wrapper differs from CreateCommand: this one returns the decoded error code
            // instead of throwing on failure.
            return new WrappedCommandReturnsErrorCode(_internalCommand.CreateCommand(
                                                          contextId,
                                                          parameterId,
                                                          isSigned,
                                                          unchecked((sbyte)floatConversion),
                                                          parameterValue.GetUInt32(
                                                              byteIndex: 0, 
                                                              isBigEndian: true)));
        }
        
        /// <summary>
        /// The Write* builders add nothing; each forwards to the CreateSet* builder of the same
        /// value type, so changes belong there.
        /// </summary>
        public IPiccoloCommand<INullResponse> CreateWriteParameterByIdAsByteCommand(
            ushort contextId,
            ushort parameterId,
            byte parameterValue)
        {
            return CreateSetParameterByIdAsByteCommand(contextId, parameterId, parameterValue);
        }

        public IPiccoloCommand<INullResponse> CreateWriteParameterByIdAsIntCommand(
            ushort contextId,
            ushort parameterId,
            int parameterValue)
        {
            return CreateSetParameterByIdAsIntCommand(contextId, parameterId, parameterValue);
        }
        
        public IPiccoloCommand<INullResponse> CreateWriteParameterByIdAsUIntCommand(
            ushort contextId,
            ushort parameterId,
            uint parameterValue)
        {
            return CreateSetParameterByIdAsUIntCommand(contextId, parameterId, parameterValue);
        }

        public IPiccoloCommand<INullResponse> CreateWriteParameterByIdAsDoubleCommand(
            ushort contextId,
            ushort parameterId,
            ushort numberOfFractionalBits,
            double parameterValue)
        {
            return CreateSetParameterByIdAsDoubleCommand(contextId, parameterId, numberOfFractionalBits, parameterValue);
        }
        
        public IPiccoloCommand<INullResponse> CreateWriteParameterByIdAsBoolCommand(
            ushort contextId,
            ushort parameterId,
            bool parameterValue)
        {
            return CreateSetParameterByIdAsBoolCommand(contextId, parameterId, parameterValue);
        }
        
        public IPiccoloCommand<INullResponse> CreateWriteParameterByIdAsDateTimeOffsetCommand(
            ushort contextId,
            ushort parameterId,
            DateTimeOffset parameterValue)
        {
            return CreateSetParameterByIdAsDateTimeOffsetCommand(contextId, parameterId, parameterValue);
        }

        /// <summary>
        /// A byte is passed straight to the internal command, implicitly widened to uint, so it
        /// skips the padding step; the result matches what CreateCommand would give for a one-byte
        /// list with the same flags.
        /// </summary>
        public IPiccoloCommand<INullResponse> CreateSetParameterByIdAsByteCommand(
            ushort contextId,
            ushort parameterId,
            byte parameterValue)
        {
            return new WrappedCommandReturnsNull(_internalCommand.CreateCommand(
                                                     contextId,
                                                     parameterId,
                                                     signed: false,  // 7.2.1.1
                                                     floatConversion: 0, // 7.2.1.1
                                                     parameterValue)); // UInt8 converts to UInt32
        }
        
        /// <summary>
        /// Signed ints go through CreateCommand as four bytes so their two's-complement bits reach
        /// the word unchanged: 258 gives [0x00, 0x00, 0x01, 0x02] and -2 gives 0xFFFFFFFE, while
        /// the signed flag tells the device how to read them.
        /// </summary>
        public IPiccoloCommand<INullResponse> CreateSetParameterByIdAsIntCommand(
            ushort contextId,
            ushort parameterId,
            int parameterValue)
        {
            return CreateCommand(
                contextId,
                parameterId,
                isSigned: true,  // 7.3.1.2
                floatConversion: 0, // 7.3.1.3
                parameterValue.ToBigEndianBytes(4));
        }
        
        /// <summary>
        /// A uint already is the 32-bit word, so it is passed through with no byte conversion.
        /// </summary>
        public IPiccoloCommand<INullResponse> CreateSetParameterByIdAsUIntCommand(
            ushort contextId,
            ushort parameterId,
            uint parameterValue)
        {
            return new WrappedCommandReturnsNull(_internalCommand.CreateCommand(
                                                     contextId,
                                                     parameterId,
                                                     signed: false,  // 7.4.1
                                                     floatConversion: 0, // 7.4.1
                                                     parameterValue));
        }
        
        /// <summary>
        /// Encodes the double as signed fixed point with n fractional bits, where n is the low byte
        /// of numberOfFractionalBits.
        /// </summary>
        public IPiccoloCommand<INullResponse> CreateSetParameterByIdAsDoubleCommand(
            ushort contextId,
            ushort parameterId,
            ushort numberOfFractionalBits,
            double parameterValue)
        {
            var lowByte = numberOfFractionalBits.LowByte();
            // Dividing by 2^(-n) multiplies by 2^n, and the cast to long drops the fraction toward
            // zero: with n = 8, 1.5 gives 384 (0x00000180), 1.999 gives 511, and -1.5 gives -384,
            // which the unchecked cast to uint keeps as 0xFFFFFE80.
            var scaledValue = unchecked((uint)(long)(parameterValue / Math.Pow(2, -1 * lowByte)));
            // The conversion code is the negated bit count, e.g. -8 for n = 8, matching the rule
            // that a negative code means a fractional value.
            return CreateCommand(
                contextId,
                parameterId,
                isSigned: true, // 7.6.1.2
                floatConversion: lowByte * -1,
                scaledValue.ToBigEndianBytes(4));
        }
        
        /// <summary>
        /// true is sent as 1 and false as 0, unsigned and unconverted, bypassing the byte-list
        /// path.
        /// </summary>
        public IPiccoloCommand<INullResponse> CreateSetParameterByIdAsBoolCommand(
            ushort contextId,
            ushort parameterId,
            bool parameterValue)
        {
            return new WrappedCommandReturnsNull(_internalCommand.CreateCommand(
                                                     contextId,
                                                     parameterId,
                                                     signed: false, // 7.9.1
                                                     floatConversion: 0, // 7.9.1
                                                     (uint)(parameterValue ? 1 : 0)));
        }
        
        public IPiccoloCommand<INullResponse> CreateSetParameterByIdAsDateTimeOffsetCommand(
            ushort contextId,
            ushort parameterId,
            DateTimeOffset parameterValue)
        {
            // The epoch is built with offset zero, so the count below is in seconds from that
            // instant in UTC, whatever the offset of parameterValue is.
            DateTimeOffset epoch = new DateTimeOffset(new DateTime(2000, 1, 1), TimeSpan.Zero);
            // Both sides are converted to Unix seconds and subtracted; an instant one day after
            // the epoch yields 86400, and any sub-second part is dropped by ToUnixTimeSeconds.
            uint value = (uint)(parameterValue.ToUnixTimeSeconds() - epoch.ToUnixTimeSeconds());
            
            // The count then goes through CreateCommand as four big-endian bytes, which reassemble
            // to the same uint.
            return CreateCommand(
                contextId,
                parameterId,
                isSigned: false, // 7.10.1
                floatConversion: 0, // 7.10.1
                parameterValue: value.ToBigEndianBytes(4));
        }
        
        /// <summary>
        /// Like the Write* builders above, the TryWrite* builders only forward to the CreateTrySet*
        /// builder of the same type.
        /// </summary>
        public IPiccoloCommand<LpiErrorCodes> CreateTryWriteParameterByIdAsByteCommand(
            ushort contextId,
            ushort parameterId,
            byte parameterValue)
        {
            return CreateTrySetParameterByIdAsByteCommand(contextId, parameterId, parameterValue);
        }

        public IPiccoloCommand<LpiErrorCodes> CreateTryWriteParameterByIdAsIntCommand(
            ushort contextId,
            ushort parameterId,
            int parameterValue)
        {
            return CreateTrySetParameterByIdAsIntCommand(contextId, parameterId, parameterValue);
        }
        
        public IPiccoloCommand<LpiErrorCodes> CreateTryWriteParameterByIdAsUIntCommand(
            ushort contextId,
            ushort parameterId,
            uint parameterValue)
        {
            return CreateTrySetParameterByIdAsUIntCommand(contextId, parameterId, parameterValue);
        }

        public IPiccoloCommand<LpiErrorCodes> CreateTryWriteParameterByIdAsDoubleCommand(
            ushort contextId,
            ushort parameterId,
            ushort numberOfFractionalBits,
            double parameterValue)
        {
            return CreateTrySetParameterByIdAsDoubleCommand(contextId, parameterId, numberOfFractionalBits, parameterValue);
        }
        
        public IPiccoloCommand<LpiErrorCodes> CreateTryWriteParameterByIdAsBoolCommand(
            ushort contextId,
            ushort parameterId,
            bool parameterValue)
        {
            return CreateTrySetParameterByIdAsBoolCommand(contextId, parameterId, parameterValue);
        }
        
        public IPiccoloCommand<LpiErrorCodes> CreateTryWriteParameterByIdAsDateTimeOffsetCommand(
            ushort contextId,
            ushort parameterId,
            DateTimeOffset parameterValue)
        {
            return CreateTrySetParameterByIdAsDateTimeOffsetCommand(contextId, parameterId, parameterValue);
        }

        /// <summary>
        /// Same encoding as CreateSetParameterByIdAsByteCommand, wrapped to return the error code
        /// instead of throwing.
        /// </summary>
        public IPiccoloCommand<LpiErrorCodes> CreateTrySetParameterByIdAsByteCommand(
            ushort contextId,
            ushort parameterId,
            byte parameterValue)
        {
            return new WrappedCommandReturnsErrorCode(_internalCommand.CreateCommand(
                                                          contextId,
                                                          parameterId,
                                                          signed: false,  // 7.2.1.1
                                                          floatConversion: 0, // 7.2.1.1
                                                          parameterValue)); // UInt8 converts to UInt32
        }
        
        /// <summary>
        /// Same four-byte signed encoding as CreateSetParameterByIdAsIntCommand, padded and read
        /// through CreateTryCommand.
        /// </summary>
        public IPiccoloCommand<LpiErrorCodes> CreateTrySetParameterByIdAsIntCommand(
            ushort contextId,
            ushort parameterId,
            int parameterValue)
        {
            return CreateTryCommand(
                contextId,
                parameterId,
                isSigned: true,  // 7.3.1.2
                floatConversion: 0, // 7.3.1.3
                parameterValue.ToBigEndianBytes(4));
        }
        
        /// <summary>
        /// Passes the uint through unchanged, as CreateSetParameterByIdAsUIntCommand does.
        /// </summary>
        public IPiccoloCommand<LpiErrorCodes> CreateTrySetParameterByIdAsUIntCommand(
            ushort contextId,
            ushort parameterId,
            uint parameterValue)
        {
            return new WrappedCommandReturnsErrorCode(_internalCommand.CreateCommand(
                                                          contextId,
                                                          parameterId,
                                                          signed: false,  // 7.4.1
                                                          floatConversion: 0, // 7.4.1
                                                          parameterValue));
        }
        
        /// <summary>
        /// Repeats the scaling of CreateSetParameterByIdAsDoubleCommand; both must change together,
        /// or Try and non-Try writes of the same double would send different words.
        /// </summary>
        public IPiccoloCommand<LpiErrorCodes> CreateTrySetParameterByIdAsDoubleCommand(
            ushort contextId,
            ushort parameterId,
            ushort numberOfFractionalBits,
            double parameterValue)
        {
            var lowByte = numberOfFractionalBits.LowByte();
            var scaledValue = unchecked((uint)(long)(parameterValue / Math.Pow(2, -1 * lowByte)));
            return CreateTryCommand(
                contextId,
                parameterId,
                isSigned: true, // 7.6.1.2
                floatConversion: lowByte * -1,
                scaledValue.ToBigEndianBytes(4));
        }
        
        /// <summary>
        /// Same 1/0 encoding as CreateSetParameterByIdAsBoolCommand.
        /// </summary>
        public IPiccoloCommand<LpiErrorCodes> CreateTrySetParameterByIdAsBoolCommand(
            ushort contextId,
            ushort parameterId,
            bool parameterValue)
        {
            return new WrappedCommandReturnsErrorCode(_internalCommand.CreateCommand(
                                                          contextId,
                                                          parameterId,
                                                          signed: false, // 7.9.1
                                                          floatConversion: 0, // 7.9.1
                                                          (uint)(parameterValue ? 1 : 0)));
        }
        
        public IPiccoloCommand<LpiErrorCodes> CreateTrySetParameterByIdAsDateTimeOffsetCommand(
            ushort contextId,
            ushort parameterId,
            DateTimeOffset parameterValue)
        {
            // Uses the same epoch and seconds arithmetic as
            // CreateSetParameterByIdAsDateTimeOffsetCommand, so both variants send the same count.
            DateTimeOffset epoch = new DateTimeOffset(new DateTime(2000, 1, 1), TimeSpan.Zero);
            uint value = (uint)(parameterValue.ToUnixTimeSeconds() - epoch.ToUnixTimeSeconds());

            return CreateTryCommand(
                contextId,
                parameterId,
                isSigned: false, // 7.10.1
                floatConversion: 0, // 7.10.1
                parameterValue: value.ToBigEndianBytes(4));
        }

        /// <summary>
        /// Adapts the internal command to a response-less command: everything the processor needs
        /// to send it is forwarded unchanged, and only decoding is changed to turn a non-Success
        /// error code into an exception.
        /// </summary>
        private class WrappedCommandReturnsNull :
            IPiccoloCommand<INullResponse>,
            ICanDecodeResponse<INullResponse>
        {
            /// <summary>
            /// The wrapped internal command, whose decoded response carries the error code checked
            /// in DecodeResponse.
            /// </summary>
            private readonly IPiccoloCommand<IInternalLpiSetParameterByIdV1Response> _internalCommand;

            public WrappedCommandReturnsNull(IPiccoloCommand<IInternalLpiSetParameterByIdV1Response> internalCommand)
            {
                _internalCommand = internalCommand;
            }

            public INullResponse DecodeResponse(ArraySegment<byte> responseFromAid, out ArraySegment<byte> remainingBytes)
            {
                // Decoding is delegated, so remainingBytes reflects exactly what the internal
                // decoder consumed.
                var response = _internalCommand.DecodeResponse(responseFromAid, out remainingBytes);
                // Any code other than Success, including values this class has no name for,
                // becomes an InvalidOperationException whose message includes the code.
                if(response.ErrorCode != LpiErrorCodes.Success) throw new InvalidOperationException($"The command resulted in an error: {response.ErrorCode}");
                // Success carries no payload, so null is returned as the INullResponse value.
                return null;
            }

            /// <summary>
            /// Service, lock requirement and command bytes come straight from the internal command,
            /// so wrapping never changes what is sent.
            /// </summary>
            public PiccoloServiceType Service => _internalCommand.Service;

            public bool IsProgrammingLockRequired => _internalCommand.IsProgrammingLockRequired;

            public IReadOnlyList<byte> CommandBytes => _internalCommand.CommandBytes;
        }

        /// <summary>
        /// Adapter used by the Try builders: it forwards the same members as
        /// WrappedCommandReturnsNull, but decoding never checks the code, so every device result,
        /// Success or not, reaches the caller as a value.
        /// </summary>
        private class WrappedCommandReturnsErrorCode :
            IPiccoloCommand<LpiErrorCodes>,
            ICanDecodeResponse<LpiErrorCodes>
        {
            private readonly IPiccoloCommand<IInternalLpiSetParameterByIdV1Response> _internalCommand;

            public WrappedCommandReturnsErrorCode(IPiccoloCommand<IInternalLpiSetParameterByIdV1Response> internalCommand)
            {
                _internalCommand = internalCommand;
            }
            
            public LpiErrorCodes DecodeResponse(ArraySegment<byte> responseFromAid, out ArraySegment<byte> remainingBytes)
            {
                // Exceptions raised by the internal decoder itself still propagate; only the
                // device's error code is handed back as a value.
                return _internalCommand.DecodeResponse(responseFromAid, out remainingBytes).ErrorCode;
            }

            public PiccoloServiceType Service => _internalCommand.Service;

            public bool IsProgrammingLockRequired => _internalCommand.IsProgrammingLockRequired;

            public IReadOnlyList<byte> CommandBytes => _internalCommand.CommandBytes;
        }
    }
}
