/*
 * Sends the multimodal no-operation command. The injected factory builds a command whose response
 * type is INullResponse, and the injected processor executes it. The response is discarded, so
 * callers only learn whether it completed or failed. CommandCode and CapabilityBitIndex are read
 * from the factory.
 */
namespace PRINOZO.FCP.Protocols.Piccolo.Commands.Implementations.Device.Multimodal
{
    using System;
    using global::System.Threading.Tasks;
    using PRINOZO.Common.ComponentFramework;
    using PRINOZO.FCP.Protocols.Piccolo.Commands.Device.Multimodal;
    using PRINOZO.FCP.Protocols.Piccolo.Factories.Device.Multimodal;

    /// <summary>Provides an implementation of the multimodal no operation command.</summary>
    [Obsolete("Use myPiccoloProtocol.Services.Programming.Device.Multimodal.NoOpV1 instead.")]
    public class MultimodalNoOperationCommand : IMultimodalNoOperationCommand
    {
        #region Private Fields

        /// <summary>
        /// Neither field is assigned in this class. Members used while they are null throw
        /// NullReferenceException.
        /// </summary>
        [NeedsDependency]
        private readonly IPiccoloCommandProcessor _commandProcessor;
        [NeedsDependency]
        private readonly IMultimodalNoOperationCommandFactory _commandFactory;

        #endregion

        #region Public Properties

        /// <inheritdoc/>
        public byte CommandCode => this._commandFactory.CommandCode;

        /// <inheritdoc/>
        public int CapabilityBitIndex => this._commandFactory.CapabilityBitIndex;

        #endregion

        #region Public Methods

        /// <inheritdoc/>
        public async Task RunNmfiNoOperationCommandAsync()
        {
            IPiccoloCommand<INullResponse> cmd = this._commandFactory.CreateCommand();

            // The discard drops the response object. The await still makes this method fault if
            // the processor's task faults.
            _ = await this._commandProcessor.ExecuteCommandAsync(cmd)
                .ConfigureAwait(false);
        }

        #endregion
    }
}
