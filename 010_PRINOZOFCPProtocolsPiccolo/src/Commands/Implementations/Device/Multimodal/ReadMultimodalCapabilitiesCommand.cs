/*
 * Reads the multimodal capabilities as a set of integers. The injected factory builds a command
 * typed to return ISet<int>, and the injected processor executes it. The awaited set is returned
 * as the processor produced it. CommandCode and CapabilityBitIndex are forwarded from the factory.
 */
namespace PRINOZO.FCP.Protocols.Piccolo.Commands.Implementations.Device.Multimodal
{
    using System;
    using global::System.Collections.Generic;
    using global::System.Threading.Tasks;
    using PRINOZO.Common.ComponentFramework;
    using PRINOZO.FCP.Protocols.Piccolo.Commands.Device.Multimodal;
    using PRINOZO.FCP.Protocols.Piccolo.Factories.Device.Multimodal;

    /// <summary>Provides an implementation of the read multimodal capabilities command.</summary>
    [Obsolete("Use myPiccoloProtocol.Services.Programming.Device.Multimodal.GetCapabilitiesV1 instead.")]
    public class ReadMultimodalCapabilitiesCommand : IReadMultimodalCapabilitiesCommand
    {
        #region Private Fields

        /// <summary>
        /// Neither field is assigned here. Members used while they are null throw
        /// NullReferenceException.
        /// </summary>
        [NeedsDependency]
        private readonly IPiccoloCommandProcessor _commandProcessor;
        [NeedsDependency]
        private readonly IReadMultimodalCapabilitiesCommandFactory _commandFactory;

        #endregion

        #region Public Properties

        /// <inheritdoc/>
        public byte CommandCode => this._commandFactory.CommandCode;

        /// <inheritdoc/>
        public int CapabilityBitIndex => this._commandFactory.CapabilityBitIndex;

        #endregion

        #region Public Methods

        /// <inheritdoc/>
        public async Task<ISet<int>> GetCapabilitiesAsync()
        {
            IPiccoloCommand<ISet<int>> cmd = this._commandFactory.CreateCommand();

            // The set is neither copied nor checked for null here. Because the method is async,
            // any exception is delivered through the returned task.
            return await this._commandProcessor.ExecuteCommandAsync(cmd)
                .ConfigureAwait(false);
        }

        #endregion
    }
}
