/*
 * Reads the sampling information for one modality. The identifier goes to the injected factory,
 * which builds a command returning a tuple of sampling type and optional number. The injected
 * processor runs it, and the awaited tuple is returned under the interface's element names.
 * CommandCode and CapabilityBitIndex come from the factory.
 */
namespace PRINOZO.FCP.Protocols.Piccolo.Commands.Implementations.Device.Multimodal
{
    using System;
    using global::System.Threading.Tasks;
    using PRINOZO.Common.ComponentFramework;
    using PRINOZO.FCP.Protocols.Piccolo.Commands.Device.Multimodal;
    using PRINOZO.FCP.Protocols.Piccolo.Factories.Device.Multimodal;
    using PRINOZO.FCP.Protocols.Piccolo.Generated;

    /// <summary>Provides an implementation of the multimodal read modality information command.</summary>
    [Obsolete("Use myPiccoloProtocol.Services.Programming.Device.Multimodal.GetModalityInformationV1 instead.")]
    public class MultimodalReadModalityInformationCommand : IMultimodalReadModalityInformationCommand
    {
        #region Private Fields

        /// <summary>
        /// Neither field is assigned in this class. Members used while they are null throw
        /// NullReferenceException.
        /// </summary>
        [NeedsDependency]
        private readonly IPiccoloCommandProcessor _commandProcessor;
        [NeedsDependency]
        private readonly IMultimodalReadModalityInformationCommandFactory _commandFactory;

        #endregion

        #region Public Properties

        /// <inheritdoc/>
        public byte CommandCode => this._commandFactory.CommandCode;

        /// <inheritdoc/>
        public int CapabilityBitIndex => this._commandFactory.CapabilityBitIndex;

        #endregion

        #region Public Methods

        /// <inheritdoc/>
        public async Task<(SamplingType SamplingType, double? SamplingRateOrPeriod)>
            ReadModalityInformationAsync(OperableModalityIdentifiers modalityIdentifier)
        {
            // Tuple element names exist only at compile time, so sampling and frequency convert to
            // SamplingType and SamplingRateOrPeriod purely by position. Swapping the order in the
            // factory's tuple would swap the meanings.
            IPiccoloCommand<(SamplingType sampling, double? frequency)> cmd =
                this._commandFactory.CreateCommand(modalityIdentifier);

            return await this._commandProcessor.ExecuteCommandAsync(cmd)
                .ConfigureAwait(false);
        }

        #endregion
    }
}
