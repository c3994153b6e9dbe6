using System;
using System.Threading.Tasks;
using PRINOZO.Common.Extensions.System;
using PRINOZO.FCP.Protocols.Piccolo.Commands.RealTime;
using PRINOZO.FCP.Protocols.Piccolo.Factories.RealTime;

namespace PRINOZO.FCP.Protocols.Piccolo.Commands.Implementations.RealTime
{
    /// <remarks>Use the new services. The name of the corresponding service can be obtained by removing "Command" from
    ///          the name of this class.</remarks>
    [System.Obsolete("Use myPiccoloProtocol.Services.RealTime.RequestDataV1 instead.")]
    public class RequestRealTimeServiceDataCommand : IRequestRealTimeServiceDataCommand
    {
        /// <summary>
        /// Unlike most classes here, this one takes its dependencies through the constructor, so it
        /// can be created without the component framework.
        /// </summary>
        private readonly IRequestRealTimeServiceDataCommandFactory _commandFactory;
        private readonly IPiccoloCommandProcessor _commandProcessor;

        public RequestRealTimeServiceDataCommand(IRequestRealTimeServiceDataCommandFactory commandFactory, IPiccoloCommandProcessor commandProcessor)
        {
            // ThrowIfNull gives an immediate failure that names the argument, instead of a null
            // reference on the first request.
            _commandFactory = commandFactory.ThrowIfNull(nameof(commandFactory));
            _commandProcessor = commandProcessor.ThrowIfNull(nameof(commandProcessor));
        }
        #region IHasCommandCode, IHasCapabilityBit Properties
        #region IHasCommandCode Member

        public byte CommandCode => this._commandFactory.CommandCode;

        #endregion

        #region IHasCapabilityBit Members

        public int CapabilityBitIndex => this._commandFactory.CapabilityBitIndex;

        #endregion
        #endregion
        #region IPiccoloRequestProtocol methods

        /// <summary>
        /// Sends a request to the aid to send back streaming mode responses for all real time services.
        /// </summary>
        /// <returns>
        /// A task which represents this action.
        /// </returns>
        public async Task RequestRealTimeServiceStreamingModeResponsesAsync()
        {
            // This only asks the aid to begin streaming responses for all real time services; the
            // streamed data is not returned by this task.
            var command = this._commandFactory.CreateCommand();
            await this._commandProcessor.ExecuteCommandAsync(command).ConfigureAwait(false);
        }
        #endregion
    }
}
