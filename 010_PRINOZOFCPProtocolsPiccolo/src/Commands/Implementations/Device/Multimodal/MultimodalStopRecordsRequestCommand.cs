/*
 * Asks the device to stop sending records for one modality. The identifier goes to the injected
 * factory, which builds a command with an INullResponse result. The injected processor executes
 * it, and the response is discarded after completion. CommandCode and CapabilityBitIndex are read
 * from the same factory.
 */
namespace PRINOZO.FCP.Protocols.Piccolo.Commands.Implementations.Device.Multimodal
{
    using System;
    using global::System.Threading.Tasks;
    using PRINOZO.Common.ComponentFramework;
    using PRINOZO.FCP.Protocols.Piccolo.Commands.Device.Multimodal;
    using PRINOZO.FCP.Protocols.Piccolo.Factories.Device.Multimodal;
    using PRINOZO.FCP.Protocols.Piccolo.Generated;

    /// <summary>Provides an implementation of the multimodal stop records request command.</summary>
    [Obsolete("Use myPiccoloProtocol.Services.Programming.Device.Multimodal.StopRecordsRequestV1 instead.")]
    public class MultimodalStopRecordsRequestCommand : IMultimodalStopRecordsRequestCommand
    {
        #region Private Fields

        /// <summary>
        /// Neither field is assigned here. Members used while they are null throw
        /// NullReferenceException.
        /// </summary>
        [NeedsDependency]
        private readonly IPiccoloCommandProcessor _commandProcessor;
        [NeedsDependency]
        private readonly IMultimodalStopRecordsRequestCommandFactory _commandFactory;

        #endregion

        #region Public Properties

        /// <inheritdoc/>
        public byte CommandCode => this._commandFactory.CommandCode;

        /// <inheritdoc/>
        public int CapabilityBitIndex => this._commandFactory.CapabilityBitIndex;

        #endregion

        #region Public Methods

        /// <inheritdoc/>
        public async Task StopRecordsRequestAsync(OperableModalityIdentifiers modalityIdentifier)
        {
            // The modality identifier is passed without checks. No cancellation token is accepted,
            // unlike the start request.
            IPiccoloCommand<INullResponse> cmd =
                this._commandFactory.CreateCommand(modalityIdentifier);

            // Being async, failures from creation or execution are delivered through the returned
            // task.
            _ = await this._commandProcessor.ExecuteCommandAsync(cmd)
                .ConfigureAwait(false);
        }

        #endregion
    }
}
