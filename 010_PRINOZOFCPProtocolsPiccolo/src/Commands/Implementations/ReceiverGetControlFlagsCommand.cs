using System;
using System.Threading.Tasks;
using PRINOZO.Common.ComponentFramework;
using PRINOZO.FCP.Protocols.Piccolo.Commands.Receiver;
using PRINOZO.FCP.Protocols.Piccolo.Factories;

namespace PRINOZO.FCP.Protocols.Piccolo.Commands.Implementations
{
    /// <remarks>Use the new services. The name of the corresponding service can be obtained by removing "Command" from
    ///          the name of this class.</remarks>
    [System.Obsolete("Use myPiccoloProtocol.Services.Programming.Device.Receiver.GetControlFlagsV1a instead.")]
    public class ReceiverGetControlFlagsCommand : IReceiverGetControlFlagsCommand
    {
        /// <summary>
        /// These fields are injected by the component framework; the file name differs from the
        /// class name, which matters when searching for this type.
        /// </summary>
        [NeedsDependency]
        private readonly IPiccoloCommandProcessor _commandProcessor;

        [NeedsDependency]
        private readonly IReceiverGetControlFlagsCommandFactory _commandFactory;

        #region IHasCommandCode, IHasCapabilityBit Properties

        public byte CommandCode => this._commandFactory.CommandCode;

        public int CapabilityBitIndex => this._commandFactory.CapabilityBitIndex;

        #endregion

        #region IPiccoloRequestProtocol methods

        /// <summary>
        /// Sends a get receiver control flags command to an aid and returns the result.
        /// </summary>
        /// <returns>
        /// A task which contains the current control flags from the aid.
        /// </returns>
        public Task<ReceiverControlFlags> GetControlFlagsAsync()
        {
            // The processor's task is passed through without awaiting, so exceptions are raised
            // only when the caller awaits the returned task.
            var command = this._commandFactory.CreateCommand();
            return this._commandProcessor.ExecuteCommandAsync(command);
        }
        #endregion
    }
}
