/*
 * Reads the multimodal control flags through a factory-built command run by the injected
 * processor, returning the processor's task as is. Unlike the other command classes in this group,
 * this one is internal and cannot be used outside its assembly. CommandCode and CapabilityBitIndex
 * are forwarded from the factory.
 */
namespace PRINOZO.FCP.Protocols.Piccolo.Commands.Implementations.Device.Multimodal
{
    using System;
    using global::System.Threading.Tasks;
    using PRINOZO.Common.ComponentFramework;
    using PRINOZO.FCP.Protocols.Piccolo.Commands.Device.Multimodal;
    using PRINOZO.FCP.Protocols.Piccolo.Factories.Device.Multimodal;

    /// <summary>Provides an implementation of the multimodal get control flags command.</summary>
    [Obsolete("Use myPiccoloProtocol.Services.Programming.Device.Multimodal.GetControlFlagsV1 instead.")]
    internal class MultimodalGetControlFlagsCommand : IMultimodalGetControlFlagsCommand
    {
        #region Private Fields

        /// <summary>
        /// Neither field is assigned here. Members used while they are null throw
        /// NullReferenceException.
        /// </summary>
        [NeedsDependency]
        private readonly IPiccoloCommandProcessor _commandProcessor;
        [NeedsDependency]
        private readonly IMultimodalGetControlFlagsCommandFactory _commandFactory;

        #endregion
    
        #region Public Properties

        /// <inheritdoc/>
        public byte CommandCode => this._commandFactory.CommandCode;

        /// <inheritdoc/>
        public int CapabilityBitIndex => this._commandFactory.CapabilityBitIndex;

        #endregion

        #region Public Methods

        /// <inheritdoc/>
        public Task<MultimodalControlFlags> GetControlFlagsAsync()
        {
            // Not async, so an exception from CreateCommand is thrown straight to the caller
            // instead of being stored in the task.
            IPiccoloCommand<MultimodalControlFlags> cmd = this._commandFactory.CreateCommand();

            return this._commandProcessor.ExecuteCommandAsync(cmd);
        }

        #endregion
    }
}
