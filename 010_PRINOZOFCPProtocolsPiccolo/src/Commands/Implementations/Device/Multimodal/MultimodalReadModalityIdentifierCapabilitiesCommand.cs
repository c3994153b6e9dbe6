/*
 * Reads the set of modality identifier capabilities as integers. The injected factory builds a
 * command typed to return ISet<int>, and the injected processor executes it. The awaited set is
 * handed to the caller. CommandCode and CapabilityBitIndex are forwarded from the factory, which
 * is the single source for both.
 */
namespace PRINOZO.FCP.Protocols.Piccolo.Commands.Implementations.Device.Multimodal
{
    using System;
    using global::System.Collections.Generic;
    using global::System.Threading.Tasks;
    using PRINOZO.Common.ComponentFramework;
    using PRINOZO.FCP.Protocols.Piccolo.Commands.Device.Multimodal;
    using PRINOZO.FCP.Protocols.Piccolo.Factories.Device.Multimodal;

    /// <summary>Provides an implementation of the multimodal read modality identifier capabilities command.</summary>
    [Obsolete("Use myPiccoloProtocol.Services.Programming.Device.Multimodal.GetModalityIdentifierCapabilitiesV1 instead.")]
    public class MultimodalReadModalityIdentifierCapabilitiesCommand : IMultimodalReadModalityIdentifierCapabilitiesCommand
    {
        #region Private Fields

        /// <summary>
        /// Neither field is assigned here. Using a member while either is null throws
        /// NullReferenceException.
        /// </summary>
        [NeedsDependency]
        private readonly IPiccoloCommandProcessor _commandProcessor;
        [NeedsDependency]
        private readonly IMultimodalReadModalityIdentifierCapabilitiesCommandFactory _commandFactory;

        #endregion

        #region Public Properties

        /// <inheritdoc/>
        public byte CommandCode => this._commandFactory.CommandCode;

        /// <inheritdoc/>
        public int CapabilityBitIndex => this._commandFactory.CapabilityBitIndex;

        #endregion

        #region Public Methods

        /// <inheritdoc/>
        public async Task<ISet<int>> ReadModalityIdentifierCapabilitiesAsync()
        {
            IPiccoloCommand<ISet<int>> cmd = this._commandFactory.CreateCommand();

            // This method neither copies, filters nor checks the set for null. Whatever object the
            // processor's task yields is returned.
            return await this._commandProcessor.ExecuteCommandAsync(cmd)
                .ConfigureAwait(false);
        }

        #endregion
    }
}
