/*
 * Turns one internal get-parameter-by-id command into typed reads of a parameter as byte, bool,
 * int, double or DateTimeOffset, in throwing and non-throwing forms. Each async method builds a
 * command through a factory and hands it to the command processor, which runs it and later calls
 * the wrapper's DecodeResponse. The Read-named factories forward to the Get-named ones, and every
 * factory wraps a fresh command from the internal command for the given context and parameter id.
 * Both wrapper classes share TryDecodeSingleResponse, which decodes the reply, checks the error
 * bit and scales or converts the raw value to the requested type.
 */
namespace PRINOZO.FCP.Protocols.Piccolo.Generated
{
    using System;
    using System.Collections.Generic;
    using PRINOZO.Common.Extensions.System;
    using PRINOZO.FCP.Protocols.Piccolo.Commands;
    using PRINOZO.FCP.Protocols.Piccolo.Commands.Implementations;
    using System.Threading.Tasks;
    using PRINOZO.Common.Logging;

    internal class LpiGetParameterByIdCommands : ILpiGetParameterByIdCommands
    {
        /// <summary>
        /// Supplies the untyped command for each read; every factory calls its CreateCommand with
        /// the same context and parameter ids it was given.
        /// </summary>
        private readonly IInternalLpiGetParameterByIdV1Command _internalCommand;
        private readonly IPiccoloCommandProcessor _commandProcessor;

        public LpiGetParameterByIdCommands(IInternalLpiGetParameterByIdV1Command internalCommand, IPiccoloCommandProcessor commandProcessor)
        {
            _internalCommand = internalCommand;
            _commandProcessor = commandProcessor;
        }

        /// <summary>
        /// Each Get…Async method builds the matching throwing command and returns the processor's
        /// task, so decoding a reply with any error code, including ParameterNotFound, throws
        /// InvalidOperationException.
        /// </summary>
        public Task<byte> GetParameterByIdAsByteAsync(ushort contextId, ushort parameterId)
        {
            return _commandProcessor.ExecuteCommandAsync(CreateReadParameterByIdAsByteCommand(contextId, parameterId));
        }

        public Task<bool> GetParameterByIdAsBoolAsync(ushort contextId, ushort parameterId)
        {
            return _commandProcessor.ExecuteCommandAsync(CreateReadParameterByIdAsBoolCommand(contextId, parameterId));
        }

        public Task<int> GetParameterByIdAsIntAsync(ushort contextId, ushort parameterId)
        {
            return _commandProcessor.ExecuteCommandAsync(CreateReadParameterByIdAsIntCommand(contextId, parameterId));
        }

        public Task<double> GetParameterByIdAsDoubleAsync(ushort contextId, ushort parameterId)
        {
            return _commandProcessor.ExecuteCommandAsync(CreateReadParameterByIdAsDoubleCommand(contextId, parameterId));
        }

        public Task<DateTimeOffset> GetParameterByIdAsDateTimeOffsetAsync(ushort contextId, ushort parameterId)
        {
            return _commandProcessor.ExecuteCommandAsync(CreateReadParameterByIdAsDateTimeOffsetCommand(contextId, parameterId));
        }

        /// <summary>
        /// The TryGet…Async methods differ only in the wrapper: a ParameterNotFound reply yields
        /// (false, null) instead of an exception, while any other error code still throws during
        /// decoding.
        /// </summary>
        public Task<(bool HasValue, byte? Value)> TryGetParameterAsByteAsync(ushort contextId, ushort parameterId)
        {
            return _commandProcessor.ExecuteCommandAsync(CreateTryReadParameterAsByteCommand(contextId, parameterId));
        }

        public Task<(bool HasValue, bool? Value)> TryGetParameterAsBoolAsync(ushort contextId, ushort parameterId)
        {
            return _commandProcessor.ExecuteCommandAsync(CreateTryReadParameterAsBoolCommand(contextId, parameterId));
        }

        public Task<(bool HasValue, int? Value)> TryGetParameterAsIntAsync(ushort contextId, ushort parameterId)
        {
            return _commandProcessor.ExecuteCommandAsync(CreateTryReadParameterAsIntCommand(contextId, parameterId));
        }

        public Task<(bool HasValue, double? Value)> TryGetParameterAsDoubleAsync(ushort contextId, ushort parameterId)
        {
            return _commandProcessor.ExecuteCommandAsync(CreateTryReadParameterAsDoubleCommand(contextId, parameterId));
        }

        public Task<(bool HasValue, DateTimeOffset? Value)> TryGetParameterAsDateTimeOffsetAsync(ushort contextId, ushort parameterId)
        {
            return _commandProcessor.ExecuteCommandAsync(CreateTryReadParameterAsDateTimeOffsetCommand(contextId, parameterId));
        }

        /// <summary>
        /// Read-named factories are pure aliases of the Get-named factories below and return the
        /// same kind of wrapper.
        /// </summary>
        public IPiccoloCommand<byte> CreateReadParameterByIdAsByteCommand(ushort contextId, ushort parameterId)
        {
            return CreateGetParameterByIdAsByteCommand(contextId, parameterId);
        }

        public IPiccoloCommand<bool> CreateReadParameterByIdAsBoolCommand(ushort contextId, ushort parameterId)
        {
            return CreateGetParameterByIdAsBoolCommand(contextId, parameterId);
        }

        public IPiccoloCommand<int> CreateReadParameterByIdAsIntCommand(ushort contextId, ushort parameterId)
        {
            return CreateGetParameterByIdAsIntCommand(contextId, parameterId);
        }

        public IPiccoloCommand<double> CreateReadParameterByIdAsDoubleCommand(ushort contextId, ushort parameterId)
        {
            return CreateGetParameterByIdAsDoubleCommand(contextId, parameterId);
        }

        public IPiccoloCommand<DateTimeOffset> CreateReadParameterByIdAsDateTimeOffsetCommand(ushort contextId, ushort parameterId)
        {
            return CreateGetParameterByIdAsDateTimeOffsetCommand(contextId, parameterId);
        }

        /// <summary>
        /// Each call asks the internal command for a new command and wraps it, so the returned
        /// object carries the internal command's service, lock flag and bytes and only changes how
        /// the reply is decoded.
        /// </summary>
        public IPiccoloCommand<byte> CreateGetParameterByIdAsByteCommand(ushort contextId, ushort parameterId)
        {
            return new WrappedGetParameterByIdCommand<byte>(_internalCommand.CreateCommand(contextId, parameterId));
        }

        public IPiccoloCommand<bool> CreateGetParameterByIdAsBoolCommand(ushort contextId, ushort parameterId)
        {
            return new WrappedGetParameterByIdCommand<bool>(_internalCommand.CreateCommand(contextId, parameterId));
        }

        public IPiccoloCommand<int> CreateGetParameterByIdAsIntCommand(ushort contextId, ushort parameterId)
        {
            return new WrappedGetParameterByIdCommand<int>(_internalCommand.CreateCommand(contextId, parameterId));
        }

        public IPiccoloCommand<double> CreateGetParameterByIdAsDoubleCommand(ushort contextId, ushort parameterId)
        {
            return new WrappedGetParameterByIdCommand<double>(_internalCommand.CreateCommand(contextId, parameterId));
        }

        public IPiccoloCommand<DateTimeOffset> CreateGetParameterByIdAsDateTimeOffsetCommand(ushort contextId, ushort parameterId)
        {
            return new WrappedGetParameterByIdCommand<DateTimeOffset>(_internalCommand.CreateCommand(contextId, parameterId));
        }

        public IPiccoloCommand<(bool HasValue, byte? Value)> CreateTryReadParameterAsByteCommand(ushort contextId, ushort parameterId)
        {
            return CreateTryGetParameterAsByteCommand(contextId, parameterId);
        }

        public IPiccoloCommand<(bool HasValue, bool? Value)> CreateTryReadParameterAsBoolCommand(ushort contextId, ushort parameterId)
        {
            return CreateTryGetParameterAsBoolCommand(contextId, parameterId);
        }

        public IPiccoloCommand<(bool HasValue, int? Value)> CreateTryReadParameterAsIntCommand(ushort contextId, ushort parameterId)
        {
            return CreateTryGetParameterAsIntCommand(contextId, parameterId);
        }

        public IPiccoloCommand<(bool HasValue, double? Value)> CreateTryReadParameterAsDoubleCommand(ushort contextId, ushort parameterId)
        {
            return CreateTryGetParameterAsDoubleCommand(contextId, parameterId);
        }

        public IPiccoloCommand<(bool HasValue, DateTimeOffset? Value)> CreateTryReadParameterAsDateTimeOffsetCommand(ushort contextId, ushort parameterId)
        {
            return CreateTryGetParameterAsDateTimeOffsetCommand(contextId, parameterId);
        }

        /// <summary>
        /// The Try factories wrap with a nullable T so the failed case can carry null; C# tuple
        /// element names do not affect type identity, so the wrapper's (successfulRead, value)
        /// tuple converts to the (HasValue, Value) return type.
        /// </summary>
        public IPiccoloCommand<(bool HasValue, byte? Value)> CreateTryGetParameterAsByteCommand(ushort contextId, ushort parameterId)
        {
            return new WrappedTryGetParameterByIdCommand<byte?>(_internalCommand.CreateCommand(contextId, parameterId));
        }

        public IPiccoloCommand<(bool HasValue, bool? Value)> CreateTryGetParameterAsBoolCommand(ushort contextId, ushort parameterId)
        {
            return new WrappedTryGetParameterByIdCommand<bool?>(_internalCommand.CreateCommand(contextId, parameterId));
        }

        public IPiccoloCommand<(bool HasValue, int? Value)> CreateTryGetParameterAsIntCommand(ushort contextId, ushort parameterId)
        {
            return new WrappedTryGetParameterByIdCommand<int?>(_internalCommand.CreateCommand(contextId, parameterId));
        }

        public IPiccoloCommand<(bool HasValue, double? Value)> CreateTryGetParameterAsDoubleCommand(ushort contextId, ushort parameterId)
        {
            return new WrappedTryGetParameterByIdCommand<double?>(_internalCommand.CreateCommand(contextId, parameterId));
        }

        public IPiccoloCommand<(bool HasValue, DateTimeOffset? Value)> CreateTryGetParameterAsDateTimeOffsetCommand(ushort contextId, ushort parameterId)
        {
            return new WrappedTryGetParameterByIdCommand<DateTimeOffset?>(_internalCommand.CreateCommand(contextId, parameterId));
        }

        /// <summary>
        /// Presents the internal command under a typed result: it forwards the three command
        /// properties unchanged and replaces only decoding.
        /// </summary>
        private class WrappedGetParameterByIdCommand<T> : IPiccoloCommand<T>, ICanDecodeResponse<T>
        {
            private readonly IPiccoloCommand<IInternalLpiGetParameterByIdV1BaseResponse> _command;

            public WrappedGetParameterByIdCommand(IPiccoloCommand<IInternalLpiGetParameterByIdV1BaseResponse> command)
            {
                _command = command;
            }

            public T DecodeResponse(ArraySegment<byte> responseFromAid, out ArraySegment<byte> remainingBytes)
            {
                var decodedResult = TryDecodeSingleResponse<T>(_command, responseFromAid, out remainingBytes);
                // TryDecodeSingleResponse already throws for every error except ParameterNotFound,
                // so reaching this throw means the parameter was not found; the message still
                // reports the error code.
                if (!decodedResult.success)
                {
                    throw new InvalidOperationException(FormattableString.Invariant($"The command resulted in an error: {decodedResult.errorCode}"));
                }

                return decodedResult.value;
            }

            /// <summary>
            /// Forwarded so the processor sends exactly what the internal command would send.
            /// </summary>
            public PiccoloServiceType Service => _command.Service;
            public bool IsProgrammingLockRequired => _command.IsProgrammingLockRequired;
            public IReadOnlyList<byte> CommandBytes => _command.CommandBytes;
        }

        /// <summary>
        /// Non-throwing counterpart of WrappedGetParameterByIdCommand; every factory here
        /// instantiates it with a nullable T.
        /// </summary>
        private class WrappedTryGetParameterByIdCommand<T> : IPiccoloCommand<(bool successfulRead, T value)>, ICanDecodeResponse<(bool successfulRead, T value)>
        {
            private readonly IPiccoloCommand<IInternalLpiGetParameterByIdV1BaseResponse> _command;

            public WrappedTryGetParameterByIdCommand(IPiccoloCommand<IInternalLpiGetParameterByIdV1BaseResponse> command)
            {
                _command = command;
            }

            public (bool successfulRead, T value) DecodeResponse(ArraySegment<byte> responseFromAid, out ArraySegment<byte> remainingBytes)
            {
                var decodedResult = TryDecodeSingleResponse<T>(_command, responseFromAid, out remainingBytes);
                // On ParameterNotFound this yields (false, null) because the helper returns
                // default(T); on success it yields (true, converted value).
                return (decodedResult.success, decodedResult.value);
            }

            public PiccoloServiceType Service => _command.Service;
            public bool IsProgrammingLockRequired => _command.IsProgrammingLockRequired;
            public IReadOnlyList<byte> CommandBytes => _command.CommandBytes;
        }

        /// <summary>
        /// Shared decoder: returns success false only for ParameterNotFound, throws
        /// InvalidOperationException for any other error code, and otherwise returns the raw value
        /// converted for T.
        /// </summary>
        private static (bool success, LpiErrorCodes errorCode, T value) TryDecodeSingleResponse<T>(IPiccoloCommand<IInternalLpiGetParameterByIdV1BaseResponse> command, ArraySegment<byte> responseFromAid, out ArraySegment<byte> remainingBytes)
        {
            var success = false;
            var errorCode = LpiErrorCodes.Success;
            T retVal = default;

            // The inner command decodes first in every case, so remainingBytes is set even when
            // the reply turns out to be an error.
            IInternalLpiGetParameterByIdV1BaseResponse decodedResponse = command.DecodeResponse(responseFromAid, out remainingBytes);

            // Bit 0 of the first byte of the raw reply, not a field of the decoded object, decides
            // whether it is read as an error or a success response.
            var isError = (responseFromAid.GetItem(0) & 0b00000001) != 0;
            if (isError)
            {
                var errorResponse = decodedResponse.ToErrorResponse();
                errorCode = errorResponse.ErrorCode;
                // Only this code is reported through the return value; errorCode is kept so the
                // throwing wrapper can put it in its message.
                if (errorResponse.ErrorCode == LpiErrorCodes.ParameterNotFound)
                {
                    return (success, errorCode, retVal);
                }
                throw new InvalidOperationException(FormattableString.Invariant($"The command resulted in an error: {errorResponse.ErrorCode}"));
            }

            var successResponse = decodedResponse.ToSuccessResponse();
            success = true;

            var rawValue = successResponse.Value;

            // Get the result in the appropriate format.
            var floatConversion = successResponse.FloatConversion;
            // Doubles are fixed-point: raw value times two to the power FloatConversion. Example:
            // raw 10 with FloatConversion -2 gives 10 * 0.25 = 2.5; with FloatConversion 3 it
            // gives 80.
            if (typeof(T) == typeof(double) || typeof(T) == typeof(double?))
            {
                double powerOfTwo = Math.Pow(2, floatConversion);
                // When Signed is set the raw value is cast to int before scaling, so it is
                // multiplied as an int rather than in its raw type.
                retVal = successResponse.Signed
                    ? ((int) rawValue * powerOfTwo).ConvertTo<T>()
                    : (rawValue * powerOfTwo).ConvertTo<T>();
            }
            else if (typeof(T) == typeof(DateTimeOffset) || typeof(T) == typeof(DateTimeOffset?))
            {
                // Dates are the raw value as a count of seconds after this fixed UTC epoch; for
                // example a raw value of 90 gives the epoch plus one minute and thirty seconds.
                var piccoloDate = new DateTimeOffset(2000, 1, 1, 0, 0, 0, TimeSpan.Zero);
                retVal = piccoloDate.AddSeconds(rawValue).ConvertTo<T>();
            }
            else if (typeof(T) == typeof(byte?))
            {
                // Nullable byte and bool are converted to their plain type first and then to T;
                // non-nullable byte and bool requests, like int and int?, fall to the final branch
                // instead.
                byte value = rawValue.ConvertTo<byte>();
                retVal = value.ConvertTo<T>();
            }
            else if (typeof(T) == typeof(bool?))
            {
                bool value =  rawValue.ConvertTo<bool>();
                retVal = value.ConvertTo<T>();
            }
            else
            {
                // Handles int, int?, byte and bool; as with doubles, Signed makes the raw value
                // pass through int before conversion to T.
                retVal = successResponse.Signed
                    ? ((int) rawValue).ConvertTo<T>()
                    : rawValue.ConvertTo<T>();
            }

            return (success, errorCode, retVal);
        }
    }
}
