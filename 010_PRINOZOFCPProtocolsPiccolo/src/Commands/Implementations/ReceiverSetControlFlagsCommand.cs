using System.Threading.Tasks;
using PRINOZO.Common.ComponentFramework;
using PRINOZO.FCP.Protocols.Piccolo.Commands.Receiver;
using PRINOZO.FCP.Protocols.Piccolo.Factories;

namespace PRINOZO.FCP.Protocols.Piccolo.Commands.Implementations
{
    /// <remarks>Use the new services. The name of the corresponding service can be obtained by removing "Command" from
    ///          the name of this class.</remarks>
    [System.Obsolete("Use myPiccoloProtocol.Services.Programming.Device.Receiver.SetControlFlagsV1a instead.")]
    public class ReceiverSetControlFlagsCommand : IReceiverSetControlFlagsCommand
    {
        /// <summary>
        /// These fields are injected by the component framework and are used without null checks.
        /// </summary>
        [NeedsDependency]
        private readonly IPiccoloCommandProcessor _commandProcessor;
        [NeedsDependency]
        private readonly IReceiverSetControlFlagsCommandFactory _commandFactory;

        #region IHasCommandCode, IHasCapabilityBit Properties

        public byte CommandCode => this._commandFactory.CommandCode;

        public int CapabilityBitIndex => this._commandFactory.CapabilityBitIndex;

        #endregion

        #region IPiccoloRequestProtocol methods

        /// <summary>
        /// Sends a set control flags command to an aid.
        /// </summary>
        /// <param name="setCommandFlagsToOne">If set to <c>true</c> command flags set to one.</param>
        /// <param name="controlFlags">The control flags.</param>
        /// <returns>
        /// A task to await the completion of this operation.
        /// </returns>
        public Task SetControlFlagsAsync(bool setCommandFlagsToOne, ReceiverControlFlags controlFlags)
        {
            // The flag chooses whether the given control flags are set to one or cleared. Both
            // values go to the factory unchanged, so any check on them happens there.
            var command = this._commandFactory.CreateCommand(setCommandFlagsToOne, controlFlags);
            return this._commandProcessor.ExecuteCommandAsync(command);
        }
        #endregion
    }
}
