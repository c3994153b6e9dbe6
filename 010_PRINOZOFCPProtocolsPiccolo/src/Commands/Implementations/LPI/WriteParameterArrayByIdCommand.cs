/*
 * Writes array values (bool, byte, DateTimeOffset, double, int, uint) or a string to one device
 * parameter addressed by context id and parameter id. Each type has two methods. The Try form
 * returns the LpiErrorCode the processor yields. The Write form builds an INullResponse command
 * and only awaits completion. Every method takes the same two steps: it gets a typed command from
 * the injected factory and executes it on the injected processor. Adding a type therefore means a
 * pair of methods here and matching factory methods.
 */
using PRINOZO.Common.ComponentFramework;
using PRINOZO.FCP.Protocols.Piccolo.Commands.LPI;
using PRINOZO.FCP.Protocols.Piccolo.Factories.Implementations;
using PRINOZO.FCP.Protocols.Piccolo.Factories.LPI;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace PRINOZO.FCP.Protocols.Piccolo.Commands.Implementations.LPI
{
    /// <inheritdoc cref="IWriteParameterArrayByIdCommand"/>
    [Obsolete("Use myPiccoloProtocol.Services.Programming.Lpi.SetParameterArrayByIdV1 instead.")]
    public class WriteParameterArrayByIdCommand : IWriteParameterArrayByIdCommand
    {
        /// <inheritdoc/>
        public byte CommandCode
        {
            get
            {
                // Every method in this class shares this value. It is read from the factory each
                // time and not stored.
                return _commandFactory.CommandCode;
            }
        }

        /// <inheritdoc/>
        public int CapabilityBitIndex
        {
            get
            {
                // This is passed through from the factory, and this class does not test the index
                // before sending.
                return _commandFactory.CapabilityBitIndex;
            }
        }

        /// <inheritdoc/>
        public async Task<LpiErrorCode> TryWriteParameterByIdAsBoolArrayAsync(ushort contextId, ushort parameterId, ushort elementIndex, IReadOnlyCollection<bool> elementValues)
        {
            // elementIndex and elementValues go to the factory as given. An empty collection is
            // not treated specially here, and a null one is passed on as null.
            IPiccoloCommand<LpiErrorCode> command = _commandFactory.CreateTryWriteParametersByIdAsBoolArrayCommand(contextId, parameterId, elementIndex, elementValues);

            // ConfigureAwait(false) avoids resuming on the caller's synchronization context, which
            // matters for library code called from a UI thread.
            // The Try variants hand the device's error code back to the caller, while the plain
            // Write variants below return nothing.
            return await _commandProcessor.ExecuteCommandAsync(command).ConfigureAwait(false);
        }

        /// <inheritdoc/>
        public async Task<LpiErrorCode> TryWriteParameterByIdAsByteArrayAsync(ushort contextId, ushort parameterId, ushort elementIndex, IReadOnlyCollection<byte> elementValues)
        {
            // Same pattern as the bool variant; the byte collection is handed over without being
            // copied here.
            IPiccoloCommand<LpiErrorCode> command = _commandFactory.CreateTryWriteParametersByIdAsByteArrayCommand(contextId, parameterId, elementIndex, elementValues);

            return await _commandProcessor.ExecuteCommandAsync(command).ConfigureAwait(false);
        }

        /// <inheritdoc/>
        public async Task<LpiErrorCode> TryWriteParameterByIdAsDateTimeOffsetArrayAsync(ushort contextId, ushort parameterId, ushort elementIndex, IReadOnlyCollection<DateTimeOffset> elementValues)
        {
            // DateTimeOffset values are forwarded with their offsets untouched, and this method
            // does no conversion.
            IPiccoloCommand<LpiErrorCode> command = _commandFactory.CreateTryWriteParametersByIdAsDateTimeOffsetArrayCommand(contextId, parameterId, elementIndex, elementValues);

            return await _commandProcessor.ExecuteCommandAsync(command).ConfigureAwait(false);
        }

        /// <inheritdoc/>
        public async Task<LpiErrorCode> TryWriteParameterByIdAsDoubleArrayAsync(ushort contextId, ushort parameterId, ushort elementIndex, int fractionalBitsPerElement, int bitsPerElement, IReadOnlyCollection<double> elementValues)
        {
            // Both widths are ints forwarded in this order. This method does not check that they
            // are positive or that fractionalBitsPerElement is below bitsPerElement, and swapping
            // them at a call site would still compile.
            IPiccoloCommand<LpiErrorCode> command = _commandFactory.CreateTryWriteParametersByIdAsDoubleArrayCommand(contextId, parameterId, elementIndex, fractionalBitsPerElement, bitsPerElement, elementValues);

            return await _commandProcessor.ExecuteCommandAsync(command).ConfigureAwait(false);
        }

        /// <inheritdoc/>
        public async Task<LpiErrorCode> TryWriteParameterByIdAsIntArrayAsync(ushort contextId, ushort parameterId, ushort elementIndex, int bitsPerElement, IReadOnlyCollection<int> elementValues)
        {
            // bitsPerElement is forwarded as given, and no check here ties it to the size of the
            // int values.
            IPiccoloCommand<LpiErrorCode> command = _commandFactory.CreateTryWriteParametersByIdAsIntArrayCommand(contextId, parameterId, elementIndex, bitsPerElement, elementValues);

            return await _commandProcessor.ExecuteCommandAsync(command).ConfigureAwait(false);
        }

        /// <inheritdoc/>
        public async Task<LpiErrorCode> TryWriteParameterByIdAsStringAsync(ushort contextId, ushort parameterId, string parameterValue)
        {
            // The string form takes no elementIndex. A null or empty string is passed on to the
            // factory unchanged.
            IPiccoloCommand<LpiErrorCode> command = _commandFactory.CreateTryWriteParametersByIdAsStringCommand(contextId, parameterId, parameterValue);

            return await _commandProcessor.ExecuteCommandAsync(command).ConfigureAwait(false);
        }

        /// <inheritdoc/>
        public async Task<LpiErrorCode> TryWriteParameterByIdAsUIntArrayAsync(ushort contextId, ushort parameterId, ushort elementIndex, int bitsPerElement, IReadOnlyCollection<uint> elementValues)
        {
            // This mirrors the int variant for uint values and forwards bitsPerElement the same
            // way.
            IPiccoloCommand<LpiErrorCode> command = _commandFactory.CreateTryWriteParametersByIdAsUIntArrayCommand(contextId, parameterId, elementIndex, bitsPerElement, elementValues);

            return await _commandProcessor.ExecuteCommandAsync(command).ConfigureAwait(false);
        }

        /// <inheritdoc/>
        public async Task WriteParameterByIdAsBoolArrayAsync(ushort contextId, ushort parameterId, ushort elementIndex, IReadOnlyCollection<bool> elementValues)
        {
            // The Write forms await the INullResponse command and drop its result. A normal return
            // tells the caller only that execution completed, and no LpiErrorCode is returned.
            IPiccoloCommand<INullResponse> command = _commandFactory.CreateWriteParametersByIdAsBoolArrayCommand(contextId, parameterId, elementIndex, elementValues);

            await _commandProcessor.ExecuteCommandAsync(command).ConfigureAwait(false);
        }

        /// <inheritdoc/>
        public async Task WriteParameterByIdAsByteArrayAsync(ushort contextId, ushort parameterId, ushort elementIndex, IReadOnlyCollection<byte> elementValues)
        {
            // The byte values are forwarded as given, and elementIndex is not checked against the
            // collection size.
            IPiccoloCommand<INullResponse> command = _commandFactory.CreateWriteParametersByIdAsByteArrayCommand(contextId, parameterId, elementIndex, elementValues);

            await _commandProcessor.ExecuteCommandAsync(command).ConfigureAwait(false);
        }

        /// <inheritdoc/>
        public async Task WriteParameterByIdAsDateTimeOffsetArrayAsync(ushort contextId, ushort parameterId, ushort elementIndex, IReadOnlyCollection<DateTimeOffset> elementValues)
        {
            // Same flow as the Try DateTimeOffset variant, but the result is discarded.
            IPiccoloCommand<INullResponse> command = _commandFactory.CreateWriteParametersByIdAsDateTimeOffsetArrayCommand(contextId, parameterId, elementIndex, elementValues);

            await _commandProcessor.ExecuteCommandAsync(command).ConfigureAwait(false);
        }

        /// <inheritdoc/>
        public async Task WriteParameterByIdAsDoubleArrayAsync(ushort contextId, ushort parameterId, ushort elementIndex, int fractionalBitsPerElement, int bitsPerElement, IReadOnlyCollection<double> elementValues)
        {
            // This takes the same fractional and total widths as the Try double variant, in the
            // same order, so the two forms stay interchangeable apart from their result.
            IPiccoloCommand<INullResponse> command = _commandFactory.CreateWriteParametersByIdAsDoubleArrayCommand(contextId, parameterId, elementIndex, fractionalBitsPerElement, bitsPerElement, elementValues);

            await _commandProcessor.ExecuteCommandAsync(command).ConfigureAwait(false);
        }

        /// <inheritdoc/>
        public async Task WriteParameterByIdAsIntArrayAsync(ushort contextId, ushort parameterId, ushort elementIndex, int bitsPerElement, IReadOnlyCollection<int> elementValues)
        {
            // The int values and bitsPerElement are forwarded unchanged. As with every Write form,
            // only completion is reported.
            IPiccoloCommand<INullResponse> command = _commandFactory.CreateWriteParametersByIdAsIntArrayCommand(contextId, parameterId, elementIndex, bitsPerElement, elementValues);

            await _commandProcessor.ExecuteCommandAsync(command).ConfigureAwait(false);
        }

        /// <inheritdoc/>
        public async Task WriteParameterByIdAsStringAsync(ushort contextId, ushort parameterId, string parameterValue)
        {
            // Like the Try string form, this has no element index, and the value goes to the
            // factory as given.
            IPiccoloCommand<INullResponse> command = _commandFactory.CreateWriteParametersByIdAsStringCommand(contextId, parameterId, parameterValue);

            await _commandProcessor.ExecuteCommandAsync(command).ConfigureAwait(false);
        }

        /// <inheritdoc/>
        public async Task WriteParameterByIdAsUIntArrayAsync(ushort contextId, ushort parameterId, ushort elementIndex, int bitsPerElement, IReadOnlyCollection<uint> elementValues)
        {
            // As in every Write variant, the awaited call lets processor exceptions reach the
            // caller through this task.
            IPiccoloCommand<INullResponse> command = _commandFactory.CreateWriteParametersByIdAsUIntArrayCommand(contextId, parameterId, elementIndex, bitsPerElement, elementValues);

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
        private readonly IWriteParameterArrayByIdCommandFactory _commandFactory = default(IWriteParameterArrayByIdCommandFactory);
    }
}
