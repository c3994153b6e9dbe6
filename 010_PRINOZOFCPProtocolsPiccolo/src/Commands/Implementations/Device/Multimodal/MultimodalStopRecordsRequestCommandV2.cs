/*
 * Stops record transmission for one modality, like the first version. The injected factory builds
 * the command, and the injected processor's task is returned without awaiting. CommandCode and
 * CapabilityBitIndex come from the factory.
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
    [Obsolete("Use myPiccoloProtocol.Services.Programming.Device.Multimodal.StopRecordsRequestV2 instead.")]
    public class MultimodalStopRecordsRequestCommandV2 : IMultimodalStopRecordsRequestCommandV2
    {
        #region Private Fields

        /// <summary>
        /// Neither field is assigned in this class. Members used while they are null throw
        /// NullReferenceException.
        /// </summary>
        [NeedsDependency]
        private readonly IPiccoloCommandProcessor _commandProcessor;
        [NeedsDependency]
        private readonly IMultimodalStopRecordsRequestCommandFactoryV2 _commandFactory;

        #endregion

        #region Public Properties

        /// <inheritdoc/>
        public byte CommandCode => this._commandFactory.CommandCode;

        /// <inheritdoc/>
        public int CapabilityBitIndex => this._commandFactory.CapabilityBitIndex;

        #endregion

        #region Public Methods

        /// <inheritdoc/>
        public Task StopRecordsRequestAsync(OperableModalityIdentifiers modalityIdentifier)
        {
            // Without async, an exception from CreateCommand is thrown straight to the caller.
            IPiccoloCommand<INullResponse> cmd =
                this._commandFactory.CreateCommand(modalityIdentifier);

            // Task<INullResponse> converts implicitly to Task, so callers see completion and
            // failure but not the response object.
            return this._commandProcessor.ExecuteCommandAsync(cmd);
        }

        #endregion
    }
}
