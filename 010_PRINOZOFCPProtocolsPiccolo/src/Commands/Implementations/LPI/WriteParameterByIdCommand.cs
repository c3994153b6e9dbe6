/*
 * Writes one scalar value (bool, byte, DateTimeOffset, double, int or uint) to a device parameter
 * addressed by context id and parameter id. Each type has a Try method and a Write method. The Try
 * method returns the LpiErrorCode the processor yields, and the Write method runs an INullResponse
 * command and reports only completion. Both build their command with the injected factory and run
 * it on the injected processor, awaiting with ConfigureAwait(false).
 */
using PRINOZO.Common.ComponentFramework;
using PRINOZO.FCP.Protocols.Piccolo.Commands.LPI;
using PRINOZO.FCP.Protocols.Piccolo.Factories.Implementations;
using PRINOZO.FCP.Protocols.Piccolo.Factories.LPI;
using System;
using System.Threading.Tasks;

namespace PRINOZO.FCP.Protocols.Piccolo.Commands.Implementations.LPI
{
    /// <inheritdoc cref="IWriteParameterByIdCommand"/>
    [Obsolete("Use myPiccoloProtocol.Services.Programming.Lpi.SetParameterByIdV1 instead.")]
    public class WriteParameterByIdCommand : IWriteParameterByIdCommand
    {
        /// <inheritdoc/>
        public byte CommandCode
        {
            get
            {
                // Every method in this class shares this value, which is read from the factory on
                // each access.
                return _commandFactory.CommandCode;
            }
        }

        /// <inheritdoc/>
        public int CapabilityBitIndex
        {
            get
            {
                // Returned straight from the factory without a check or a cache.
                return _commandFactory.CapabilityBitIndex;
            }
        }

        /// <inheritdoc/>
        public async Task<LpiErrorCode> TryWriteParameterByIdAsBoolAsync(ushort contextId, ushort parameterId, bool parameterValue)
        {
            // The value is forwarded unchanged. The returned LpiErrorCode is whatever the
            // processor yields, and this method does not interpret it.
            IPiccoloCommand<LpiErrorCode> command = _commandFactory.CreateTryWriteParameterByIdAsBoolCommand(contextId, parameterId, parameterValue);

            return await _commandProcessor.ExecuteCommandAsync(command).ConfigureAwait(false);
        }

        /// <inheritdoc/>
        public async Task<LpiErrorCode> TryWriteParameterByIdAsByteAsync(ushort contextId, ushort parameterId, byte parameterValue)
        {
            // Same flow as the bool variant, with a byte value.
            IPiccoloCommand<LpiErrorCode> command = _commandFactory.CreateTryWriteParameterByIdAsByteCommand(contextId, parameterId, parameterValue);

            return await _commandProcessor.ExecuteCommandAsync(command).ConfigureAwait(false);
        }

        /// <inheritdoc/>
        public async Task<LpiErrorCode> TryWriteParameterByIdAsDateTimeOffsetAsync(ushort contextId, ushort parameterId, DateTimeOffset parameterValue)
        {
            // The DateTimeOffset is forwarded with its offset intact, and no conversion happens in
            // this method.
            IPiccoloCommand<LpiErrorCode> command = _commandFactory.CreateTryWriteParameterByIdAsDateTimeOffsetCommand(contextId, parameterId, parameterValue);

            return await _commandProcessor.ExecuteCommandAsync(command).ConfigureAwait(false);
        }

        /// <inheritdoc/>
        public async Task<LpiErrorCode> TryWriteParameterByIdAsDoubleAsync(ushort contextId, ushort parameterId, ushort numberOfFractionalBits, double parameterValue)
        {
            // Unlike the array class, the fractional bit count here is a ushort and there is no
            // total-width argument. Only 0 to 65535 can be passed, so no negative count reaches
            // the factory.
            IPiccoloCommand<LpiErrorCode> command = _commandFactory.CreateTryWriteParameterByIdAsDoubleCommand(contextId, parameterId, numberOfFractionalBits, parameterValue);

            return await _commandProcessor.ExecuteCommandAsync(command).ConfigureAwait(false);
        }

        /// <inheritdoc/>
        public async Task<LpiErrorCode> TryWriteParameterByIdAsIntAsync(ushort contextId, ushort parameterId, int parameterValue)
        {
            // The int value goes to the factory as given, negative values included.
            IPiccoloCommand<LpiErrorCode> command = _commandFactory.CreateTryWriteParameterByIdAsIntCommand(contextId, parameterId, parameterValue);

            return await _commandProcessor.ExecuteCommandAsync(command).ConfigureAwait(false);
        }

        /// <inheritdoc/>
        public async Task<LpiErrorCode> TryWriteParameterByIdAsUIntAsync(ushort contextId, ushort parameterId, uint parameterValue)
        {
            // The uint counterpart of the int method, forwarded the same way.
            IPiccoloCommand<LpiErrorCode> command = _commandFactory.CreateTryWriteParameterByIdAsUIntCommand(contextId, parameterId, parameterValue);

            return await _commandProcessor.ExecuteCommandAsync(command).ConfigureAwait(false);
        }

        /// <inheritdoc/>
        public async Task WriteParameterByIdAsBoolAsync(ushort contextId, ushort parameterId, bool parameterValue)
        {
            // The Write forms drop the INullResponse result, so no LpiErrorCode is returned; a
            // normal return means only that execution completed.
            IPiccoloCommand<INullResponse> command = _commandFactory.CreateWriteParameterByIdAsBoolCommand(contextId, parameterId, parameterValue);

            await _commandProcessor.ExecuteCommandAsync(command).ConfigureAwait(false);
        }

        /// <inheritdoc/>
        public async Task WriteParameterByIdAsByteAsync(ushort contextId, ushort parameterId, byte parameterValue)
        {
            // The byte value is forwarded unchanged, and only completion is reported.
            IPiccoloCommand<INullResponse> command = _commandFactory.CreateWriteParameterByIdAsByteCommand(contextId, parameterId, parameterValue);

            await _commandProcessor.ExecuteCommandAsync(command).ConfigureAwait(false);
        }

        /// <inheritdoc/>
        public async Task WriteParameterByIdAsDateTimeOffsetAsync(ushort contextId, ushort parameterId, DateTimeOffset parameterValue)
        {
            // Same DateTimeOffset handling as the Try form, without returning an error code.
            IPiccoloCommand<INullResponse> command = _commandFactory.CreateWriteParameterByIdAsDateTimeOffsetCommand(contextId, parameterId, parameterValue);

            await _commandProcessor.ExecuteCommandAsync(command).ConfigureAwait(false);
        }

        /// <inheritdoc/>
        public async Task WriteParameterByIdAsDoubleAsync(ushort contextId, ushort parameterId, ushort numberOfFractionalBits, double parameterValue)
        {
            // numberOfFractionalBits has the same ushort type and position as in the Try double
            // method.
            IPiccoloCommand<INullResponse> command = _commandFactory.CreateWriteParameterByIdAsDoubleCommand(contextId, parameterId, numberOfFractionalBits, parameterValue);

            await _commandProcessor.ExecuteCommandAsync(command).ConfigureAwait(false);
        }

        /// <inheritdoc/>
        public async Task WriteParameterByIdAsIntAsync(ushort contextId, ushort parameterId, int parameterValue)
        {
            // The int value is forwarded without a range check.
            IPiccoloCommand<INullResponse> command = _commandFactory.CreateWriteParameterByIdAsIntCommand(contextId, parameterId, parameterValue);

            await _commandProcessor.ExecuteCommandAsync(command).ConfigureAwait(false);
        }

        /// <inheritdoc/>
        public async Task WriteParameterByIdAsUIntAsync(ushort contextId, ushort parameterId, uint parameterValue)
        {
            // As in every method here, an exception from the processor reaches the caller when
            // this task is awaited.
            IPiccoloCommand<INullResponse> command = _commandFactory.CreateWriteParameterByIdAsUIntCommand(contextId, parameterId, parameterValue);

            await _commandProcessor.ExecuteCommandAsync(command).ConfigureAwait(false);
        }

        /// <summary>
        /// Command processor that provides command execution.
        /// </summary>
        [NeedsDependency]
        private readonly IPiccoloCommandProcessor _commandProcessor = default(IPiccoloCommandProcessor);

        /// <summary>
        /// Command factory.
        /// </summary>
        [NeedsDependency]
        private readonly IWriteParameterByIdCommandFactory _commandFactory = default(IWriteParameterByIdCommandFactory);
    }
}
