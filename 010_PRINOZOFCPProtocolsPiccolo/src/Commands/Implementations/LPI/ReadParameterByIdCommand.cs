using PRINOZO.Common.ComponentFramework;
using PRINOZO.FCP.Protocols.Piccolo.Commands.LPI;
using PRINOZO.FCP.Protocols.Piccolo.Factories.LPI;
using System;
using System.Threading.Tasks;

namespace PRINOZO.FCP.Protocols.Piccolo.Commands.Implementations.LPI
{
    /// <summary>
    /// Implementation of IReadParameterByIdCommand.
    /// </summary>
    /// <see cref="IReadParameterByIdCommand"/>
    [System.Obsolete("Use myPiccoloProtocol.Services.Programming.Lpi.GetParameterById instead.")]
    public class ReadParameterByIdCommand : IReadParameterByIdCommand
    {
        #region Dependencies

        /// <summary>
        /// Injected by the component framework; shared by every scalar read in this class.
        /// </summary>
        [NeedsDependency]
        private readonly IPiccoloCommandProcessor _commandProcessor;

        [NeedsDependency]
        private readonly IReadParameterByIdCommandFactory _commandFactory;

        #endregion Dependencies

        #region IHasCapabilityBit Members

        /// <summary>
        /// All the scalar read variants share this one capability bit, because they come from one
        /// factory.
        /// </summary>
        public int CapabilityBitIndex => _commandFactory.CapabilityBitIndex;

        #endregion IHasCapabilityBit Members

        #region IHasCommandCode Members

        /// <summary>
        /// All the scalar read variants share this one command code.
        /// </summary>
        public byte CommandCode => _commandFactory.CommandCode;

        #endregion IHasCommandCode Members

        #region ILpiReadParameterByIdProvider Members

        /// <summary>
        /// Reads the parameter with the specified ID as a bool.
        /// </summary>
        /// <param name="contextId">The parameter context ID.</param>
        /// <param name="parameterId">The parameter ID.</param>
        /// <returns>The bool value of the requested parameter.</returns>
        public async Task<bool> ReadParameterByIdAsBoolAsync(UInt16 contextId, UInt16 parameterId)
        {
            // The IDs go to the factory unchecked; the full ushort range, zero included, reaches
            // the factory.
            var command = _commandFactory.CreateReadParameterByIdAsBoolCommand(contextId, parameterId);
            // Awaits with ConfigureAwait(false) so the continuation does not need the caller's
            // synchronization context; the same applies to every read below.
            return await _commandProcessor.ExecuteCommandAsync(command).ConfigureAwait(continueOnCapturedContext: false);
        }

        /// <summary>
        /// Reads the parameter with the specified ID as a byte.
        /// </summary>
        /// <param name="contextId">The parameter context ID.</param>
        /// <param name="parameterId">The parameter ID.</param>
        /// <returns>The byte value of the requested parameter.</returns>
        public async Task<byte> ReadParameterByIdAsByteAsync(UInt16 contextId, UInt16 parameterId)
        {
            // Same ID handling as the bool read; only the factory method and so the result type
            // differ.
            var command = _commandFactory.CreateReadParameterByIdAsByteCommand(contextId, parameterId);
            return await _commandProcessor.ExecuteCommandAsync(command).ConfigureAwait(continueOnCapturedContext: false);
        }

        /// <summary>
        /// Reads the parameter with the specified ID as a DateTime.
        /// </summary>
        /// <param name="contextId">The parameter context ID.</param>
        /// <param name="parameterId">The parameter ID.</param>
        /// <returns>The DateTime value of the requested parameter.</returns>
        public async Task<DateTimeOffset> ReadParameterByIdAsDateTimeOffsetAsync(UInt16 contextId, UInt16 parameterId)
        {
            // Results come back as a DateTimeOffset value, even though the summary above speaks of
            // DateTime.
            var command = _commandFactory.CreateReadParameterByIdAsDateTimeOffsetCommand(contextId, parameterId);
            return await _commandProcessor.ExecuteCommandAsync(command).ConfigureAwait(continueOnCapturedContext: false);
        }

        /// <summary>
        /// Reads the parameter with the specified ID as a double.
        /// </summary>
        /// <param name="contextId">The parameter context ID.</param>
        /// <param name="parameterId">The parameter ID.</param>
        /// <returns>The double value of the requested parameter.</returns>
        public async Task<double> ReadParameterByIdAsDoubleAsync(UInt16 contextId, UInt16 parameterId)
        {
            // Same ID handling as the other scalar reads.
            var command = _commandFactory.CreateReadParameterByIdAsDoubleCommand(contextId, parameterId);
            return await _commandProcessor.ExecuteCommandAsync(command).ConfigureAwait(continueOnCapturedContext: false);
        }

        /// <summary>
        /// Reads the parameter with the specified ID as an int.
        /// </summary>
        /// <param name="contextId">The parameter context ID.</param>
        /// <param name="parameterId">The parameter ID.</param>
        /// <returns>The int value of the requested parameter.</returns>
        public async Task<int> ReadParameterByIdAsIntAsync(UInt16 contextId, UInt16 parameterId)
        {
            // Same ID handling as the other scalar reads.
            var command = _commandFactory.CreateReadParameterByIdAsIntCommand(contextId, parameterId);
            return await _commandProcessor.ExecuteCommandAsync(command).ConfigureAwait(continueOnCapturedContext: false);
        }

        /// <summary>
        /// Tries to read the parameter with the specified ID as a bool.
        /// </summary>
        /// <param name="contextId">The parameter context ID.</param>
        /// <param name="parameterId">The parameter ID.</param>
        /// <returns>Whether the parameter was found, and if so the bool value of the requested parameter.</returns>
        public async Task<(bool, bool?)> TryReadParameterByIdAsBoolAsync(UInt16 contextId, UInt16 parameterId)
        {
            // The Try variants use the factory's TryReadParameterAs naming, without ById; the
            // value is nullable so it can be absent when the flag is false.
            var command = _commandFactory.CreateTryReadParameterAsBoolCommand(contextId, parameterId);
            return await _commandProcessor.ExecuteCommandAsync(command).ConfigureAwait(continueOnCapturedContext: false);
        }

        /// <summary>
        /// Tries to read the parameter with the specified ID as a byte.
        /// </summary>
        /// <param name="contextId">The parameter context ID.</param>
        /// <param name="parameterId">The parameter ID.</param>
        /// <returns>Whether the parameter was found, and if so the byte value of the requested parameter.</returns>
        public async Task<(bool, byte?)> TryReadParameterByIdAsByteAsync(UInt16 contextId, UInt16 parameterId)
        {
            // The byte is nullable so it can be left empty when the parameter is not found.
            var command = _commandFactory.CreateTryReadParameterAsByteCommand(contextId, parameterId);
            return await _commandProcessor.ExecuteCommandAsync(command).ConfigureAwait(continueOnCapturedContext: false);
        }

        /// <summary>
        /// Tries to read the parameter with the specified ID as a DateTime.
        /// </summary>
        /// <param name="contextId">The parameter context ID.</param>
        /// <param name="parameterId">The parameter ID.</param>
        /// <returns>Whether the parameter was found, and if so the DateTime value of the requested parameter.</returns>
        public async Task<(bool, DateTimeOffset?)> TryReadParameterByIdAsDateTimeOffsetAsync(UInt16 contextId, UInt16 parameterId)
        {
            // The DateTimeOffset is nullable so it can be left empty when the parameter is not
            // found.
            var command = _commandFactory.CreateTryReadParameterAsDateTimeOffsetCommand(contextId, parameterId);
            return await _commandProcessor.ExecuteCommandAsync(command).ConfigureAwait(continueOnCapturedContext: false);
        }

        /// <summary>
        /// Tries to read the parameter with the specified ID as a double.
        /// </summary>
        /// <param name="contextId">The parameter context ID.</param>
        /// <param name="parameterId">The parameter ID.</param>
        /// <returns>Whether the parameter was found, and if so the double value of the requested parameter.</returns>
        public async Task<(bool, double?)> TryReadParameterByIdAsDoubleAsync(UInt16 contextId, UInt16 parameterId)
        {
            // The double is nullable so it can be left empty when the parameter is not found.
            var command = _commandFactory.CreateTryReadParameterAsDoubleCommand(contextId, parameterId);
            return await _commandProcessor.ExecuteCommandAsync(command).ConfigureAwait(continueOnCapturedContext: false);
        }

        /// <summary>
        /// Tries to read the parameter with the specified ID as a int.
        /// </summary>
        /// <param name="contextId">The parameter context ID.</param>
        /// <param name="parameterId">The parameter ID.</param>
        /// <returns>Whether the parameter was found, and if so the int value of the requested parameter.</returns>
        public async Task<(bool, int?)> TryReadParameterByIdAsIntAsync(UInt16 contextId, UInt16 parameterId)
        {
            // The int is nullable so it can be left empty when the parameter is not found.
            var command = _commandFactory.CreateTryReadParameterAsIntCommand(contextId, parameterId);
            return await _commandProcessor.ExecuteCommandAsync(command).ConfigureAwait(continueOnCapturedContext: false);
        }

        #endregion ILpiReadParameterByIdProvider Members
    }
}
