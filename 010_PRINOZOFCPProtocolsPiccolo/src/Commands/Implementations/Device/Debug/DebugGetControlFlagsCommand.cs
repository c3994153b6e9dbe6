using System.Threading.Tasks;
using PRINOZO.Common.ComponentFramework;
using PRINOZO.FCP.Protocols.Piccolo.Commands.Device.Debug;
using PRINOZO.FCP.Protocols.Piccolo.Factories.Device.Debug;

namespace PRINOZO.FCP.Protocols.Piccolo.Commands.Implementations.Device.Debug
{
    /// <summary>
    /// Specializes IDebugGetControlFlagsCommand for PICCOLO using a piccolo factory
    /// </summary>
    /// <seealso cref="IDebugGetControlFlagsCommand" />
    [global::System.Obsolete("Use myPiccoloProtocol.Services.Programming.Device.Debug.GetControlFlagsV1 instead.")]
    public class DebugGetControlFlagsCommand : IDebugGetControlFlagsCommand
    {
        /// <summary>
        /// Injected by the component framework; a call made before injection would dereference
        /// null.
        /// </summary>
        [NeedsDependency]
        private readonly IPiccoloCommandProcessor _commandProcessor;
        [NeedsDependency]
        private readonly IDebugGetControlFlagsCommandFactory _commandFactory;

        /// <summary>
        /// Gets the command code.
        /// </summary>
        /// <value>
        /// The command code.
        /// </value>
        public byte CommandCode => _commandFactory.CommandCode;

        /// <inheritdoc />
        public int CapabilityBitIndex => _commandFactory.CapabilityBitIndex;

        /// <summary>
        /// Queries the accessory (AID) for the current Debug Control Flags setting
        /// All flags default to 0 (off)
        /// </summary>
        /// <returns>
        /// A Debug Control Flags result
        /// </returns>
        /// <exception cref="CommunicationsErrorResponseReceivedException">A response was received from the AID, but the response indicates an error.</exception>
        public async Task<DebugControlFlags> GetControlFlagsAsync()
        {
            // Each call queries the device again; flags are not cached.
            var command = _commandFactory.CreateCommand();
            // Awaited here, unlike the firmware commands, so errors surface through this method's
            // own task.
            return await _commandProcessor.ExecuteCommandAsync(command).ConfigureAwait(false);
        }
    }
}
