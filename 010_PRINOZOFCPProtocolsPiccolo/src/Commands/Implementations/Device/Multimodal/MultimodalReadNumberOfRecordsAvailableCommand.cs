/*
 * Reads how many records a modality has available, in two ways. The first asks the injected
 * factory for a plain read command and returns the integer count the processor yields. The second
 * builds a try-read command from a starting sequence number and returns a success flag with an
 * optional count. Both run through the same processor. CommandCode and CapabilityBitIndex are
 * forwarded from the factory.
 */
namespace PRINOZO.FCP.Protocols.Piccolo.Commands.Implementations.Device.Multimodal
{
    using System;
    using global::System.Threading.Tasks;
    using PRINOZO.Common.ComponentFramework;
    using PRINOZO.FCP.Protocols.Piccolo.Commands.Device.Multimodal;
    using PRINOZO.FCP.Protocols.Piccolo.Factories.Device.Multimodal;
    using PRINOZO.FCP.Protocols.Piccolo.Generated;

    /// <summary>Provides an implementation of the multimodal read number of records available command.</summary>
    [Obsolete("Use myPiccoloProtocol.Services.Programming.Device.Multimodal.GetNumberOfRecordsAvailableV1 instead.")]
    public class MultimodalReadNumberOfRecordsAvailableCommand : IMultimodalReadNumberOfRecordsAvailableCommand
    {
        #region Private Fields

        /// <summary>
        /// Neither field is assigned here. Members used while they are null throw
        /// NullReferenceException.
        /// </summary>
        [NeedsDependency]
        private readonly IPiccoloCommandProcessor _commandProcessor;
        [NeedsDependency]
        private readonly IMultimodalReadNumberOfRecordsAvailableCommandFactory _commandFactory;

        #endregion

        #region Public Properties

        /// <inheritdoc/>
        public byte CommandCode => this._commandFactory.CommandCode;

        /// <inheritdoc/>
        public int CapabilityBitIndex => this._commandFactory.CapabilityBitIndex;

        #endregion

        #region Public Methods

        /// <inheritdoc/>
        public async Task<int> ReadNumberOfAvailableRecordsAsync(OperableModalityIdentifiers modalityIdentifier)
        {
            // Uses a different factory method than the try variant below, so the two requests are
            // built separately even though they share one command code.
            IPiccoloCommand<int> cmd = this._commandFactory.CreateReadNumberOfAvailableRecordsCommand(modalityIdentifier);

            return await this._commandProcessor.ExecuteCommandAsync(cmd)
                .ConfigureAwait(false);
        }

        /// <inheritdoc/>
        public async Task<(bool Success, int? NumberOfRecords)> TryReadNumberOfAvailableRecordsFromSequenceNumberAsync(
            OperableModalityIdentifiers modalityIdentifier, uint startingSequenceNumber)
        {
            // The tuple maps to Success and NumberOfRecords by position. startingSequenceNumber is
            // uint, so a negative value cannot be passed. The count is nullable, so a caller
            // should read Success before relying on it.
            IPiccoloCommand<(bool, int?)> cmd = this._commandFactory
                .CreateTryReadNumberOfAvailableRecordsFromSequenceNumberCommand(modalityIdentifier,
                    startingSequenceNumber);

            // Any exception from creation or execution is placed in the returned task, because the
            // method is async.
            return await this._commandProcessor.ExecuteCommandAsync(cmd)
                .ConfigureAwait(false);
        }

        #endregion
    }
}
