/*
 * Puts the device into a test mode described by SystemTestModeFlags, with a requested response
 * payload length, through a command from the V1 test mode factory.
 */
using System;
using System.Threading.Tasks;
using PRINOZO.Common.ComponentFramework;
using PRINOZO.FCP.Protocols.Piccolo.Commands.Device.System;
using PRINOZO.FCP.Protocols.Piccolo.Factories.Device.System;

namespace PRINOZO.FCP.Protocols.Piccolo.Commands.Implementations.Device.System
{
    /// <inheritdoc cref="ISystemSetTestModeCommand" />
    [Obsolete("Use myPiccoloProtocol.Services.Programming.Device.System.SetTestModeV1b instead.")]
    public class SystemSetTestModeCommand : ISystemSetTestModeCommand
    {
        #region Private Fields

        /// <summary>
        /// Never assigned in this class; the [NeedsDependency] marker is the only route by which
        /// these fields get values.
        /// </summary>
        [NeedsDependency] private readonly IPiccoloCommandProcessor _commandProcessor;
        [NeedsDependency] private readonly ISystemSetTestModeV1CommandFactory _commandFactory;

        #endregion Private Fields

        #region Public Properties

        /// <inheritdoc />
        public byte CommandCode
            => _commandFactory.CommandCode;

        /// <inheritdoc />
        public int CapabilityBitIndex
            => _commandFactory.CapabilityBitIndex;

        #endregion Public Properties

        #region Public Methods

        /// <inheritdoc cref="ISystemSetTestModeCommand.SetTestMode" />
        public Task SetTestMode(SystemTestModeFlags flags, int testModeResponsePayloadLength)
        {
            // Flags and payload length are forwarded unchanged; this method does not check the
            // length, for example against negative values.
            var command = _commandFactory.CreateCommand(flags, testModeResponsePayloadLength);
            // The task is returned directly, so the method is not async even though it returns a
            // Task.
            return _commandProcessor.ExecuteCommandAsync(command);
        }
        #endregion Public Methods
    }
}
