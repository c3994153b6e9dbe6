/*
 * Starts record transmission for a modality, continuously or for a bounded count, like the first
 * version. Here the command's response is an integer that is returned to the caller. Both methods
 * build the command through the injected factory and pass the caller's cancellation token to the
 * injected processor. Neither method is async, so the processor's task is returned directly. The
 * non-continuous method checks the count before narrowing it to ushort.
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
    [Obsolete("Use myPiccoloProtocol.Services.Programming.Device.Multimodal.StartRecordsRequestV2 instead.")]
    public class MultimodalStartRecordsRequestCommandV2 : IMultimodalStartRecordsRequestCommandV2
    {
        #region Private Fields

        /// <summary>
        /// Neither field is assigned in this class. Members used while they are null throw
        /// NullReferenceException.
        /// </summary>
        [NeedsDependency]
        private readonly IPiccoloCommandProcessor _commandProcessor;
        [NeedsDependency]
        private readonly IMultimodalStartRecordsRequestCommandFactoryV2 _commandFactory;

        #endregion

        #region Public Properties

        /// <inheritdoc/>
        public byte CommandCode => this._commandFactory.CommandCode;

        /// <inheritdoc/>
        public int CapabilityBitIndex => this._commandFactory.CapabilityBitIndex;

        #endregion

        #region Public Methods

        /// <inheritdoc/>
        public Task<int> RequestRecordsContinuousAsync(OperableModalityIdentifiers modalityIdentifier,
            uint? startingSequenceNumber, CancellationToken cancellationToken = default)
        {
            // Continuous mode sets numberOfRecordsToRead to null, so no upper count is sent.
            IPiccoloCommand<int> cmd = this._commandFactory.CreateCommand(modalityIdentifier,
                continuousResponses: true, startingSequenceNumber, numberOfRecordsToRead: null);

            // The task is returned unawaited, so an exception from CreateCommand above reaches the
            // caller synchronously.
            return this._commandProcessor.ExecuteCommandAsync(cmd, cancellationToken);
        }

        /// <inheritdoc/>
        public Task<int> RequestRecordsNonContinuousAsync(OperableModalityIdentifiers modalityIdentifier,
            uint? startingSequenceNumber, int? numberOfRecordsToRead, CancellationToken cancellationToken = default)
        {
            // When the count is null, validation is skipped and null reaches the factory.
            if (numberOfRecordsToRead.HasValue)
            {
                // The check keeps values within 1 to 65535 before the unchecked narrowing cast,
                // which would otherwise turn 65536 into 0 and 70000 into 4464. Since the method is
                // not async, a rejection here happens at the call itself, not inside a returned
                // task.
                numberOfRecordsToRead.Value.ThrowIfOutOfBounds(nameof(numberOfRecordsToRead), lowerBound: 1, upperBound: ushort.MaxValue);
            }

            IPiccoloCommand<int> cmd = this._commandFactory.CreateCommand(modalityIdentifier,
                continuousResponses: false, startingSequenceNumber, (ushort?)numberOfRecordsToRead);

            // The cancellation token is forwarded so the caller can cancel while waiting for the
            // integer response.
            return this._commandProcessor.ExecuteCommandAsync(cmd, cancellationToken);
        }

        #endregion
    }
}
