using System.Collections.Generic;
using System.Threading.Tasks;
using PRINOZO.Common.ComponentFramework;
using PRINOZO.FCP.Protocols.Piccolo.Factories;

namespace PRINOZO.FCP.Protocols.Piccolo.Commands.Implementations
{
    /// <remarks>Use the new services. The name of the corresponding service can be obtained by removing "Command" from
    ///          the name of this class.</remarks>
    [System.Obsolete("Use myPiccoloProtocol.Services.Supervisor.GetCapabilitiesV1 instead.")]
    public class ReadSupervisorCapabilitiesCommand : IReadSupervisorCapabilitiesCommand
    {
        /// <summary>
        /// These fields are injected by the component framework and are never checked for null
        /// here.
        /// </summary>
        [NeedsDependency]
        private readonly IPiccoloCommandProcessor _commandProcessor;
        [NeedsDependency]
        private readonly IReadSupervisorCapabilitiesCommandFactory _commandFactory;

        #region IHasCommandCode, IHasCapabilityBit Properties

        public byte CommandCode => this._commandFactory.CommandCode;

        public int CapabilityBitIndex => this._commandFactory.CapabilityBitIndex;

        #endregion
        
        #region IPiccoloRequestProtocol methods

        /// <summary>
        /// Sends a supervisor read service capabilities command to an aid and returns the result.
        /// </summary>
        /// <returns>
        /// A task which contains the list of supported capability codes.
        /// </returns>
        public async Task<ISet<int>> ReadSupportedCommandCodesAsync()
        {
            // The supervisor capabilities request takes no arguments; a fresh command object is
            // created for each call.
            var command = this._commandFactory.CreateCommand();
            return await this._commandProcessor.ExecuteCommandAsync(command).ConfigureAwait(false);
        }
        #endregion
    }
}
