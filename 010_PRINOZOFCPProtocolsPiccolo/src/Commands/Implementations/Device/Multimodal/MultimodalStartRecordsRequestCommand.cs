/*
 * Asks the device to start sending records for one modality, either continuously or for a bounded
 * count. Both methods call the same factory method and differ in the continuousResponses flag and
 * the record limit. The injected processor executes the command with the caller's cancellation
 * token. Responses are INullResponse and are discarded. The non-continuous path checks the
 * requested count before narrowing it to ushort.
 */
using PRINOZO.Common.Extensions.System;
namespace PRINOZO.FCP.Protocols.Piccolo.Commands.Implementations.Device.Multimodal
{
    using System;
    using global::System.Threading;
    using global::System.Threading.Tasks;
    using PRINOZO.Common.ComponentFramework;
    using PRINOZO.FCP.Protocols.Piccolo.Commands.Device.Multimodal;
    using PRINOZO.FCP.Protocols.Piccolo.Factories.Device.Multimodal;
    using PRINOZO.FCP.Protocols.Piccolo.Generated;

    using static PRINOZO.Common.Extensions.System.IntExtensions;

    /// <summary>Provides an implementation of the multimodal start records request command.</summary>
    [Obsolete("Use myPiccoloProtocol.Services.Programming.Device.Multimodal.StartRecordsRequestV1 instead.")]
    public class MultimodalStartRecordsRequestCommand : IMultimodalStartRecordsRequestCommand
    {
        #region Private Fields

        /// <summary>
        /// Neither field is assigned here. Members used while they are null throw
        /// NullReferenceException.
        /// </summary>
        [NeedsDependency]
        private readonly IPiccoloCommandProcessor _commandProcessor;
        [NeedsDependency]
        private readonly IMultimodalStartRecordsRequestCommandFactory _commandFactory;

        #endregion

        #region Public Properties

        /// <inheritdoc/>
        public byte CommandCode => this._commandFactory.CommandCode;

        /// <inheritdoc/>
        public int CapabilityBitIndex => this._commandFactory.CapabilityBitIndex;

        #endregion

        #region Public Methods

        /// <inheritdoc/>
        public async Task RequestRecordsContinuousAsync(OperableModalityIdentifiers modalityIdentifier, 
            uint? startingSequenceNumber, CancellationToken cancellationToken = default)
        {
            // In continuous mode no limit applies, so numberOfRecordsToRead is always null. A null
            // startingSequenceNumber is passed through as given.
            IPiccoloCommand<INullResponse> cmd = this._commandFactory.CreateCommand(modalityIdentifier,
                continuousResponses: true, startingSequenceNumber, numberOfRecordsToRead: null);

            // The cancellation token goes to the processor, so a caller can abandon the wait for
            // execution.
            _ = await this._commandProcessor.ExecuteCommandAsync(cmd, cancellationToken)
                .ConfigureAwait(false);
        }

        /// <inheritdoc/>
        public async Task RequestRecordsNonContinuousAsync(OperableModalityIdentifiers modalityIdentifier,
            uint? startingSequenceNumber, int? numberOfRecordsToRead, CancellationToken cancellationToken = default)
        {
            // A null count skips the check and reaches the factory as a null ushort?.
            if (numberOfRecordsToRead.HasValue)
            {
                // The range 1 to 65535 guards the narrowing cast below. That cast is unchecked by
                // default, so 70000 would otherwise become 4464 and 0 would pass as zero records.
                numberOfRecordsToRead.Value.ThrowIfOutOfBounds(nameof(numberOfRecordsToRead), lowerBound: 1, upperBound: ushort.MaxValue);
            }

            // After the check, the cast keeps every accepted value exact. For example, 500 stays
            // 500.
            IPiccoloCommand<INullResponse> cmd = this._commandFactory.CreateCommand(modalityIdentifier,
                continuousResponses: false, startingSequenceNumber, (ushort?)numberOfRecordsToRead);

            // Because the method is async, a failure from the range check or the processor reaches
            // the caller through the returned task.
            _ = await this._commandProcessor.ExecuteCommandAsync(cmd, cancellationToken)
                .ConfigureAwait(false);
        }

        #endregion
    }
}
