/*
 * Reads the multimodal status flags. The injected factory builds a command typed to return
 * MultimodalStatusFlags, the injected processor executes it, and the awaited flags are handed back
 * unchanged. CommandCode and CapabilityBitIndex are forwarded from the factory, so this class
 * holds no protocol values itself.
 */
namespace PRINOZO.FCP.Protocols.Piccolo.Commands.Implementations.Device.Multimodal
{
    using System;
    using global::System.Threading.Tasks;
    using PRINOZO.Common.ComponentFramework;
    using PRINOZO.FCP.Protocols.Piccolo.Commands.Device.Multimodal;
    using PRINOZO.FCP.Protocols.Piccolo.Factories.Device.Multimodal;

    /// <summary>Provides an implementation of the multimodal read status command.</summary>
    [Obsolete("Use myPiccoloProtocol.Services.Programming.Device.Multimodal.GetStatusV1 instead.")]
    public class MultimodalReadStatusCommand : IMultimodalReadStatusCommand
    {
        #region Private Fields

        /// <summary>
        /// Neither field is assigned here. Members used while they are null throw
        /// NullReferenceException.
        /// </summary>
        [NeedsDependency]
        private readonly IPiccoloCommandProcessor _commandProcessor;
        [NeedsDependency]
        private readonly IMultimodalReadStatusCommandFactory _commandFactory;

        #endregion

        #region Public Properties

        /// <inheritdoc/>
        public byte CommandCode => this._commandFactory.CommandCode;

        /// <inheritdoc/>
        public int CapabilityBitIndex => this._commandFactory.CapabilityBitIndex;

        #endregion

        #region Public Methods

        /// <inheritdoc/>
        public async Task<MultimodalStatusFlags> ReadMultimodalStatusAsync()
        {
            IPiccoloCommand<MultimodalStatusFlags> cmd = this._commandFactory.CreateCommand();

            // Because of the await inside an async method, failures from the processor surface
            // through the returned task.
            return await this._commandProcessor.ExecuteCommandAsync(cmd)
                .ConfigureAwait(false);
        }

        #endregion
    }
}
