using System;
using System.Threading.Tasks;
using PRINOZO.Common.ComponentFramework;
using PRINOZO.FCP.Protocols.Piccolo.Factories;

namespace PRINOZO.FCP.Protocols.Piccolo.Commands.Implementations
{
    /// <summary>
    /// Class to read the protocol version.
    /// </summary>
    /// <remarks>Use the new services. The name of the corresponding service can be obtained by removing "Command" from
    ///          the name of this class.</remarks>
    [Obsolete("Use myPiccoloProtocol.Services.Programming.Device.GetProtocolVersionV1 instead.")]
    public class ReadProtocolVersionCommand : IReadProtocolVersionCommand
    {
        /// <summary>
        /// The dependency fields are filled in by the component framework, not by a constructor;
        /// until that happens, every member here would dereference null.
        /// </summary>
        [NeedsDependency]
        private readonly IPiccoloCommandProcessor _commandProcessor;
        [NeedsDependency]
        private readonly IReadProtocolVersionCommandFactory _commandFactory;

        #region IHasCommandCode, IHasCapabilityBit Properties

        /// <summary>
        /// Both values are read from the factory on every access, so they follow whatever the
        /// injected factory reports.
        /// </summary>
        public byte CommandCode => this._commandFactory.CommandCode;

        public int CapabilityBitIndex => this._commandFactory.CapabilityBitIndex;

        #endregion

        #region IPiccoloRequestProtocol Methods

        /// <summary>
        /// Sends a read protocol version command to an aid and returns the result.
        /// A task which contains the result of the query.
        /// </summary>
        public async Task<Version> ReadProtocolVersionAsync()
        {
            var command = this._commandFactory.CreateCommand();
            // ConfigureAwait(false) keeps the continuation off the caller's synchronization
            // context, so blocking callers on a UI thread do not deadlock.
            return await this._commandProcessor.ExecuteCommandAsync(command).ConfigureAwait(false);
        }
        #endregion
    }
}
