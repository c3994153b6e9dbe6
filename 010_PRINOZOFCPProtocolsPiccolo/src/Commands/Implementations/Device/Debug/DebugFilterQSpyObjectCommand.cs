using System.Threading.Tasks;
using PRINOZO.Common.ComponentFramework;
using PRINOZO.FCP.Protocols.Piccolo.Commands.Device.Debug;
using PRINOZO.FCP.Protocols.Piccolo.Factories.Device.Debug;

namespace PRINOZO.FCP.Protocols.Piccolo.Commands.Implementations.Device.Debug
{
    /// <summary>
    /// Specializes IDebugFilterQSpyObjectCommand for PICCOLO using a piccolo factory.
    /// </summary>
    /// <seealso cref="IDebugFilterQSpyObjectCommand" />
    [global::System.Obsolete("Use myPiccoloProtocol.Services.Programming.Device.Debug.FilterQSpyObjectV1 instead.")]
    public class DebugFilterQSpyObjectCommand : IDebugFilterQSpyObjectCommand
    {
        /// <summary>
        /// Filled in by the component framework, not a constructor, so these fields stay null until
        /// injection runs and there is no null check in this class.
        /// </summary>
        [NeedsDependency]
        private readonly IPiccoloCommandProcessor _commandProcessor;
        [NeedsDependency]
        private readonly IDebugFilterQSpyObjectCommandFactory _commandFactory;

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
        /// Filter QSpy Events sent to QSpy on a per QSpy Record basis.
        /// </summary>
        /// <param name="objectToFilter">The type of object to filter. Should be one of the FCP Services listed in the interface spec.</param>
        /// <param name="qSpyObjectId">The ID of the object to filter.</param>
        /// <returns>
        /// A task that represents the completion of the request.
        /// If the task resolves without throwing an exception, the command was successful.
        /// </returns>
        /// <exception cref="CommunicationsErrorResponseReceivedException">A response was received from the AID, but the response indicates an error.</exception>
        public async Task FilterQSpyRecordsToObjectAsync(
            DebugFilterObjectType objectToFilter,
            int qSpyObjectId)
        {
            // The object type and id pass through unchecked.
            var command = _commandFactory.CreateCommand(objectToFilter, qSpyObjectId);
            // The reply carries no value; awaiting only propagates errors. ConfigureAwait(false)
            // avoids resuming on the caller's context.
            await _commandProcessor.ExecuteCommandAsync(command).ConfigureAwait(false);
        }
    }
}
