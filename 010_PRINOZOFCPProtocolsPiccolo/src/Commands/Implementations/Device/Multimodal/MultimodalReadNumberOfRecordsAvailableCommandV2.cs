/*
 * Reads available record counts for a modality with richer results than the first version. The
 * plain read returns two integers, one for the closed file and one for the open file. The try
 * read, given a starting sequence number, returns a success flag, an optional count from that
 * number and a count following the current sequence number. Both commands come from the injected
 * factory and run through the injected processor. CommandCode and CapabilityBitIndex come from the
 * factory.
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
    [Obsolete("Use myPiccoloProtocol.Services.Programming.Device.Multimodal.GetNumberOfRecordsAvailableV2 instead.")]
    public class MultimodalReadNumberOfRecordsAvailableCommandV2 : IMultimodalReadNumberOfRecordsAvailableCommandV2
    {
        #region Private Fields

        /// <summary>
        /// Neither field is assigned in this class. Members used while they are null throw
        /// NullReferenceException.
        /// </summary>
        [NeedsDependency]
        private readonly IPiccoloCommandProcessor _commandProcessor;
        [NeedsDependency]
        private readonly IMultimodalReadNumberOfRecordsAvailableCommandFactoryV2 _commandFactory;

        #endregion

        #region Public Properties

        /// <inheritdoc/>
        public byte CommandCode => this._commandFactory.CommandCode;

        /// <inheritdoc/>
        public int CapabilityBitIndex => this._commandFactory.CapabilityBitIndex;

        #endregion

        #region Public Methods

        /// <inheritdoc/>
        public async Task<(int NumberOfRecordsInClosedFile, int NumberOfRecordsInOpenFile)> ReadNumberOfAvailableRecordsAsync(
            OperableModalityIdentifiers modalityIdentifier)
        {
            // The unnamed pair converts by position: the first item becomes
            // NumberOfRecordsInClosedFile and the second NumberOfRecordsInOpenFile. Their order in
            // the factory's result must match.
            IPiccoloCommand<(int, int)> cmd =
                this._commandFactory.CreateReadNumberOfAvailableRecordsCommand(modalityIdentifier);

            return await this._commandProcessor.ExecuteCommandAsync(cmd)
                .ConfigureAwait(false);
        }

        /// <inheritdoc/>
        public async Task<(bool Success, int? NumberOfRecordsFromSequenceNumber, int NumberOfRecordsFollowingCurrentSequenceNumber)> 
            TryReadNumberOfAvailableRecordsFromSequenceNumberAsync(OperableModalityIdentifiers modalityIdentifier,
                uint startingSequenceNumber)
        {
            // Three unnamed items map by position to Success, NumberOfRecordsFromSequenceNumber
            // and NumberOfRecordsFollowingCurrentSequenceNumber. Only the middle one is nullable,
            // so callers should check Success before using it.
            IPiccoloCommand<(bool, int?, int)> cmd = this._commandFactory
                .CreateTryReadNumberOfAvailableRecordsFromSequenceNumberCommand(modalityIdentifier,
                    startingSequenceNumber);

            // Being async, the method places any exception from either step into its returned
            // task.
            return await this._commandProcessor.ExecuteCommandAsync(cmd)
                .ConfigureAwait(false);
        }

        #endregion
    }
}
