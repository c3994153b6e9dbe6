/*
 * Queries the aid for the status of one service. The injected factory builds a command for the
 * requested service id, and the injected processor executes it and yields the decoded status.
 * Command code and capability bit come from the same factory, so they match the command it builds.
 */
using System.Threading.Tasks;
using PRINOZO.Common.ComponentFramework;
using PRINOZO.FCP.Protocols.Piccolo.Factories;

namespace PRINOZO.FCP.Protocols.Piccolo.Commands.Implementations
{
    /// <remarks>Use the new services. The name of the corresponding service can be obtained by removing "Command" from
    ///          the name of this class.</remarks>
    [System.Obsolete("Use myPiccoloProtocol.Services.Supervisor.GetServiceStatusV1 instead.")]
    public class SupervisorGetServiceStatusCommand : ISupervisorGetServiceStatusCommand
    {
        /// <summary>
        /// No constructor sets this field; it is filled by injection and used without a null check.
        /// </summary>
        [NeedsDependency]
        private readonly IPiccoloCommandProcessor _commandProcessor;
        [NeedsDependency]
        private readonly ISupervisorGetServiceStatusCommandFactory _commandFactory;

        #region IHasCommandCode, IHasCapabilityBit Properties
        public byte CommandCode => this._commandFactory.CommandCode;

        public int CapabilityBitIndex => this._commandFactory.CapabilityBitIndex;

        #endregion

        #region IPiccoloRequestProtocol methods

        /// <summary>
        /// The service id goes to the factory unchanged; this method does no range check of its
        /// own.
        /// </summary>
        public async Task<PiccoloServiceStatus> GetServiceStatusAsync(int serviceIdToQuery)
        {
            var command = this._commandFactory.CreateCommand(serviceIdToQuery);
            // Any exception from the processor reaches the caller through the returned task.
            return await this._commandProcessor.ExecuteCommandAsync(command).ConfigureAwait(false);
        }
        #endregion
    }
}
