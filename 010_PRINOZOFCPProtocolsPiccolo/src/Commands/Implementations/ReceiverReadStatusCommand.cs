using System;
using System.Threading.Tasks;
using PRINOZO.Common.ComponentFramework;
using PRINOZO.FCP.Protocols.Piccolo.Commands.Receiver;
using PRINOZO.FCP.Protocols.Piccolo.Factories;

namespace PRINOZO.FCP.Protocols.Piccolo.Commands.Implementations
{
    /// <remarks>Use the new services. The name of the corresponding service can be obtained by removing "Command" from
    ///          the name of this class.</remarks>
    [System.Obsolete("Use myPiccoloProtocol.Services.Programming.Device.Receiver.GetStatusV1 instead.")]
    public class ReceiverReadStatusCommand : IReceiverReadStatusCommand
    {
        /// <summary>
        /// These fields are injected by the component framework; both the request path and the
        /// decode path depend on the factory.
        /// </summary>
        [NeedsDependency]
        private readonly IPiccoloCommandProcessor _commandProcessor;
        [NeedsDependency]
        private readonly IReceiverReadStatusCommandFactory _commandFactory;

        #region IHasCommandCode, IHasCapabilityBit, ICanDecodeResponse Properties

        public byte CommandCode => this._commandFactory.CommandCode;
        public int CapabilityBitIndex => this._commandFactory.CapabilityBitIndex;

        #endregion

        #region IPiccoloRequestProtocol Methods

        /// <summary>
        /// Sends a read receiver status command to an aid and returns the result.
        /// </summary>
        /// <returns>
        /// A task which contains the read receiver status result.
        /// </returns>
        public Task<ReceiverStatusFlags> ReadReceiverStatusAsync()
        {
            var command = this._commandFactory.CreateCommand();
            // The task is returned unawaited, so the caller observes any failure from the
            // processor.
            return this._commandProcessor.ExecuteCommandAsync(command);
        }

        /// <summary>
        /// Decodes the receiver status report update.
        /// </summary>
        /// <param name="responseFromAid">The response from the aid containing the status.</param>
        /// <param name="remainingBytes">The bytes after the status report update, which can
        ///  be parsed as another report if one is present.</param>
        /// <returns>
        /// The decoded receiver status flags.
        /// </returns>
        public ReceiverStatusFlags DecodeResponse(ArraySegment<byte> responseFromAid, out ArraySegment<byte> remainingBytes)
        {
            // Decoding is delegated to the factory, so status reports that arrive unrequested and
            // replies to ReadReceiverStatusAsync are parsed the same way. The caller loops on
            // remainingBytes to read several reports packed into one response.
            return this._commandFactory.DecodeResponse(responseFromAid, out remainingBytes);
        }

        #endregion
    }
}
