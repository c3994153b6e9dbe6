using System.Collections.Generic;
using System.Threading.Tasks;
using PRINOZO.Common.ComponentFramework;
using PRINOZO.FCP.Protocols.Piccolo.Factories;

namespace PRINOZO.FCP.Protocols.Piccolo.Commands.Implementations
{
    /// <remarks>Use the new services. The name of the corresponding service can be obtained by removing "Command" from
    ///          the name of this class.</remarks>
    [System.Obsolete("Use myPiccoloProtocol.Services.Supervisor.GetServicesV1 instead.")]
    public class SupervisorGetServicesCommand : ISupervisorGetServicesCommand
    {
        /// <summary>
        /// These fields are injected by the component framework and are never checked for null
        /// here.
        /// </summary>
        [NeedsDependency]
        private readonly IPiccoloCommandProcessor _commandProcessor;
        [NeedsDependency]
        private readonly ISupervisorGetServicesCommandFactory _commandFactory;

        #region IHasCommandCode, IHasCapabilityBit Properties

        public byte CommandCode => this._commandFactory.CommandCode;

        public int CapabilityBitIndex => this._commandFactory.CapabilityBitIndex;

        #endregion
        
        #region IPiccoloRequestProtocol methods

        /// <summary>
        /// Sends a supervisor get services command to an aid and returns the result.
        /// </summary>
        /// <returns>
        /// A task which contains the set of supported services.
        /// </returns>
        public async Task<ISet<int>> GetServicesAsync()
        {
            var command = this._commandFactory.CreateCommand();
            // The returned set holds the service ids the supervisor reports; those ids are the
            // input for the capability and status queries.
            return await this._commandProcessor.ExecuteCommandAsync(command).ConfigureAwait(false);
        }
        #endregion
    }
}
