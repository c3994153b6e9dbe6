using System.Collections.Generic;
using System.Threading.Tasks;
using PRINOZO.Common.ComponentFramework;
using PRINOZO.FCP.Protocols.Piccolo.Factories;

namespace PRINOZO.FCP.Protocols.Piccolo.Commands.Implementations
{
    /// <remarks>Use the new services. The name of the corresponding service can be obtained by removing "Command" from
    ///          the name of this class.</remarks>
    [System.Obsolete("Use myPiccoloProtocol.Services.Supervisor.GetCapabilitiesV1 instead.")]
    public class SupervisorGetServiceCapabilitiesCommand : ISupervisorGetServiceCapabilitiesCommand
    {
        /// <summary>
        /// These fields are injected by the component framework; nothing here checks them before
        /// use.
        /// </summary>
        [NeedsDependency]
        private readonly IPiccoloCommandProcessor _commandProcessor;
        [NeedsDependency]
        private readonly ISupervisorGetServiceCapabilitiesCommandFactory _commandFactory;

        #region IHasCommandCode, IHasCapabilityBit Properties

        public byte CommandCode => this._commandFactory.CommandCode;

        public int CapabilityBitIndex => this._commandFactory.CapabilityBitIndex;

        #endregion
        
        #region IPiccoloRequestProtocol methods

        /// <summary>
        /// Sends a read service capabilities command for a target service to an aid.
        /// </summary>
        /// <param name="serviceIdToQuery">The id of the target service, which will be checked for supported commands.</param>
        /// <returns>
        /// A task which contains the reply from the aid.
        /// </returns>
        public async Task<ISet<int>> GetServiceCapabilitiesAsync(int serviceIdToQuery)
        {
            // The service id is passed to the factory unvalidated; it should be one of the ids
            // returned by SupervisorGetServicesCommand.
            var command = this._commandFactory.CreateCommand(serviceIdToQuery);
            return await this._commandProcessor.ExecuteCommandAsync(command).ConfigureAwait(false);
        }
        #endregion
    }
}
