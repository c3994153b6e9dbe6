using System.Threading.Tasks;
using PRINOZO.Common.ComponentFramework;
using PRINOZO.FCP.Protocols.Piccolo.Factories;

namespace PRINOZO.FCP.Protocols.Piccolo.Commands.Implementations
{
    /// <remarks>Use the new services. The name of the corresponding service can be obtained by removing "Command" from
    ///          the name of this class.</remarks>
    [System.Obsolete("Use myPiccoloProtocol.Services.Programming.Device.Receiver.NoOpV1 instead.")]
    public class ReceiverNoOperationCommand : IReceiverNoOperationCommand
    {
        /// <summary>
        /// These fields are injected by the component framework; nothing here checks them before
        /// use.
        /// </summary>
        [NeedsDependency]
        private readonly IPiccoloCommandProcessor _commandProcessor;
        [NeedsDependency]
        private readonly IReceiverNoOperationCommandFactory _commandFactory;

        #region IHasCommandCode, IHasCapabilityBit Properties

        public byte CommandCode => this._commandFactory.CommandCode;

        public int CapabilityBitIndex => this._commandFactory.CapabilityBitIndex;

        #endregion

        /// <summary>
        /// Sends a no operation command to an aid.
        /// </summary>
        public async Task RunReceiverNoOperationCommandAsync()
        {
            var command = this._commandFactory.CreateCommand();
            // The result of the no-operation command is discarded; the call only shows that the
            // aid answered without the processor throwing.
            await this._commandProcessor.ExecuteCommandAsync(command).ConfigureAwait(false);
        }
    }
}
