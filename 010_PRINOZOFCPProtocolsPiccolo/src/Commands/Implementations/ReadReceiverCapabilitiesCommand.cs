using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using PRINOZO.Common.ComponentFramework;
using PRINOZO.FCP.Protocols.Piccolo.Factories;

namespace PRINOZO.FCP.Protocols.Piccolo.Commands.Implementations
{
    /// <remarks>Use the new services. The name of the corresponding service can be obtained by removing "Command" from
    ///          the name of this class.</remarks>
    [Obsolete("Use myPiccoloProtocol.Services.Programming.Device.Receiver.GetCapabilitiesV1 instead.")]
    public class ReadReceiverCapabilitiesCommand : IReadReceiverCapabilitiesCommand
    {
        /// <summary>
        /// These fields are injected by the component framework; the class has no constructor that
        /// checks them, so a missing registration shows up as a null reference on first use.
        /// </summary>
        [NeedsDependency]
        private readonly IPiccoloCommandProcessor _commandProcessor;
        [NeedsDependency]
        private readonly IReceiverReadCapabilitiesCommandFactory _commandFactory;

        #region IHasCommandCode, IHasCapabilityBit Properties

        public byte CommandCode => this._commandFactory.CommandCode;

        public int CapabilityBitIndex => this._commandFactory.CapabilityBitIndex;

        #endregion
        
        #region IPiccoloRequestProtocol methods

        /// <summary>
        /// Sends a receiver read capabilities command to an aid and returns the result.
        /// </summary>
        /// <returns>
        /// A task which contains the list of supported capability codes.
        /// </returns>
        public async Task<ISet<int>> ReadSupportedCommandCodesAsync()
        {
            // The returned set holds the command codes the receiver reports as supported; callers
            // can compare it against CommandCode before sending other commands.
            var command = this._commandFactory.CreateCommand();
            return await this._commandProcessor.ExecuteCommandAsync(command).ConfigureAwait(false);
        }
        #endregion
    }
}
