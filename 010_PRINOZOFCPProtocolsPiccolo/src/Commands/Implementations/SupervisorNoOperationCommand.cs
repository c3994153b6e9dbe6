using System.Threading.Tasks;
using PRINOZO.Common.ComponentFramework;
using PRINOZO.FCP.Protocols.Piccolo.Factories;

namespace PRINOZO.FCP.Protocols.Piccolo.Commands.Implementations
{
    /// <remarks>Use the new services. The name of the corresponding service can be obtained by removing "Command" from
    ///          the name of this class.</remarks>
    [System.Obsolete("Use myPiccoloProtocol.Services.Supervisor.NoOpV1 instead.")]
    public class SupervisorNoOperationCommand : ISupervisorNoOperationCommand
    {
        /// <summary>
        /// These fields are injected by the component framework; nothing here checks them before
        /// use.
        /// </summary>
        [NeedsDependency]
        private readonly IPiccoloCommandProcessor _commandProcessor;
        [NeedsDependency]
        private readonly ISupervisorNoOperationCommandFactory _commandFactory;

        #region IHasCommandCode, IHasCapabilityBit Properties

        public byte CommandCode => this._commandFactory.CommandCode;

        public int CapabilityBitIndex => this._commandFactory.CapabilityBitIndex;

        #endregion
        
        #region IPiccoloRequestProtocol methods

        /// <summary>
        /// Sends a no operation command to an aid.
        /// </summary>
        /// <returns>
        /// A task to await the completion of this member.
        /// </returns>
        public async Task RunSupervisorNoOperationCommandAsync()
        {
            var command = this._commandFactory.CreateCommand();
            // The reply carries no data that is used; the awaited call only confirms a round trip
            // to the supervisor.
            await this._commandProcessor.ExecuteCommandAsync(command).ConfigureAwait(false);
        }
        #endregion
    }
}
