using System.Collections.Generic;
using System.Threading.Tasks;
using PRINOZO.Common.ComponentFramework;
using PRINOZO.FCP.Protocols.Piccolo.Factories;

namespace PRINOZO.FCP.Protocols.Piccolo.Commands.Implementations
{
    /// <remarks>Use the new services. The name of the corresponding service can be obtained by removing "Command" from
    ///          the name of this class.</remarks>
    [System.Obsolete("Use myPiccoloProtocol.Services.Programming.Afs.WriteFileV1 instead.")]
    public class WriteFileCommand : IWriteFileCommand
    {
        /// <summary>
        /// These fields are injected by the component framework; byte offset and data are checked,
        /// if at all, by the factory.
        /// </summary>
        [NeedsDependency] 
        private readonly IPiccoloCommandProcessor _commandProcessor;
        [NeedsDependency] 
        private readonly IWriteFileCommandFactory _commandFactory;

        #region IHasCommandCode, IHasCapabilityBit Properties
        public byte CommandCode => this._commandFactory.CommandCode;
        public int CapabilityBitIndex => this._commandFactory.CapabilityBitIndex;

        #endregion
        #region IPiccoloRequestProtocol Methods

        /// <summary>
        /// Sends a write file command to an aid, which serves to send a block of data bytes to the aid's non
        /// volatile flash memory.
        /// </summary>
        /// <param name="byteOffset">The byte offset where data should be written.</param>
        /// <param name="data">The data to write.</param>
        /// <returns>
        /// A task to await the completion of this operation.
        /// </returns>
        /// <exception cref="PiccoloException">Thrown in cases of errors from the aid.</exception>
        public async Task WriteFileAsync(int byteOffset, IReadOnlyList<byte> data)
        {
            // The offset and data go to the factory unchanged. An empty list, a negative offset or
            // a block too large for one frame is not rejected here.
            var command = this._commandFactory.CreateCommand(byteOffset, data);
            // Errors reported by the aid surface as PiccoloException from the processor; nothing
            // is caught or retried here.
            await this._commandProcessor.ExecuteCommandAsync(command).ConfigureAwait(false);
        }
        #endregion
    }
}
