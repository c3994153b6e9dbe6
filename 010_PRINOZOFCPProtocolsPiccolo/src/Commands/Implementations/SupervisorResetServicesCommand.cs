using System.Threading.Tasks;
using PRINOZO.Common.ComponentFramework;
using PRINOZO.FCP.Protocols.Piccolo.Factories;

namespace PRINOZO.FCP.Protocols.Piccolo.Commands.Implementations
{
    /// <remarks>Use the new services. The name of the corresponding service can be obtained by removing "Command" from
    ///          the name of this class.</remarks>
    [System.Obsolete("Use myPiccoloProtocol.Services.Supervisor.ResetServicesV1 instead.")]
    public class SupervisorResetServicesCommand : ISupervisorResetServicesCommand
    {
        /// <summary>
        /// These fields are injected by the component framework and are used without null checks.
        /// </summary>
        [NeedsDependency]
        private readonly IPiccoloCommandProcessor _commandProcessor;
        [NeedsDependency]
        private readonly ISupervisorResetServicesCommandFactory _commandFactory;

        #region IHasCommandCode, IHasCapabilityBit Properties

        public byte CommandCode => this._commandFactory.CommandCode;

        public int CapabilityBitIndex => this._commandFactory.CapabilityBitIndex;

        #endregion
        #region IPiccoloRequestProtocol methods

        /// <summary>
        /// Sends a supervisor request to reset all services.
        /// </summary>
        /// <returns>
        /// A task to await the completion of this operation.
        /// </returns>
        public async Task ResetServicesAsync()
        {
            var command = this._commandFactory.CreateCommand();
            // One request resets every supervisor service; there is no parameter to pick a single
            // service.
            await this._commandProcessor.ExecuteCommandAsync(command).ConfigureAwait(false);
        }
        #endregion
    }
}
