/*
 * Writes multimodal control flags. The boolean and the flags value go unchanged to the injected
 * factory, which builds a command with an INullResponse result. The injected processor executes
 * it, and the response is discarded once it completes. CommandCode and CapabilityBitIndex come
 * from the same factory.
 */
namespace PRINOZO.FCP.Protocols.Piccolo.Commands.Implementations.Device.Multimodal
{
    using System;
    using global::System.Threading.Tasks;
    using PRINOZO.Common.ComponentFramework;
    using PRINOZO.FCP.Protocols.Piccolo.Commands.Device.Multimodal;
    using PRINOZO.FCP.Protocols.Piccolo.Factories.Device.Multimodal;

    /// <summary>Provides an implementation of the multimodal set control flags command.</summary>
    [Obsolete("Use myPiccoloProtocol.Services.Programming.Device.Multimodal.SetControlFlagsV1 instead.")]
    public class MultimodalSetControlFlagsCommand : IMultimodalSetControlFlagsCommand
    {
        #region Private Fields

        /// <summary>
        /// Neither field is assigned in this class. Members used while they are null throw
        /// NullReferenceException.
        /// </summary>
        [NeedsDependency]
        private readonly IPiccoloCommandProcessor _commandProcessor;
        [NeedsDependency]
        private readonly IMultimodalSetControlFlagsCommandFactory _commandFactory;

        #endregion

        #region Public Properties

        /// <inheritdoc/>
        public byte CommandCode => this._commandFactory.CommandCode;

        /// <inheritdoc/>
        public int CapabilityBitIndex => this._commandFactory.CapabilityBitIndex;

        #endregion

        #region Public Methods

        /// <inheritdoc/>
        public async Task SetControlFlagsAsync(bool setCommandFlagsToOne, MultimodalControlFlags controlFlags)
        {
            // Neither argument is checked here. How setCommandFlagsToOne combines with
            // controlFlags is decided by the factory.
            IPiccoloCommand<INullResponse> cmd = this._commandFactory.CreateCommand(setCommandFlagsToOne, controlFlags);

            // The result carries no data, so only completion or failure is passed on to the
            // caller.
            _ = await this._commandProcessor.ExecuteCommandAsync(cmd)
                .ConfigureAwait(false);
        }

        #endregion
    }
}
