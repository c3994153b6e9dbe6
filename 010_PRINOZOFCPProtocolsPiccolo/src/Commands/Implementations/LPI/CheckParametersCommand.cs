using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using PRINOZO.Common.ComponentFramework;
using PRINOZO.FCP.Protocols.Piccolo.Commands.LPI;
using PRINOZO.FCP.Protocols.Piccolo.Factories.LPI;

namespace PRINOZO.FCP.Protocols.Piccolo.Commands.Implementations.LPI
{
    /// <remarks>Use the new services. The name of the corresponding service can be obtained by removing "Command" from
    ///          the name of this class.</remarks>
    [System.Obsolete("Use myPiccoloProtocol.Services.Programming.Lpi.CheckParametersV1 instead.")]
    public class CheckParametersCommand : ICheckParametersCommand
    {
        /// <summary>
        /// These fields are injected by the component framework; the contexts list is passed on
        /// without a null or empty check.
        /// </summary>
        [NeedsDependency]
        private readonly IPiccoloCommandProcessor _commandProcessor;
        [NeedsDependency]
        private readonly ICheckParametersCommandFactory _commandFactory;

        #region IHasCommandCode, IHasCapabilityBit Properties

        public byte CommandCode => this._commandFactory.CommandCode;

        public int CapabilityBitIndex => this._commandFactory.CapabilityBitIndex;

        #endregion

        /// <summary>
        /// Checks the parameters.
        /// </summary>
        /// <param name="contexts">The contexts to check.</param>
        /// <returns>The number of parameter checks reported as failing by the aid.</returns>
        public async Task<int> CheckParametersAsync(IList<ProtocolContextRequest> contexts)
        {
            // The result is a count of failing checks, so zero means every parameter check passed;
            // an exception from the processor is a different outcome.
            var command = this._commandFactory.CreateCommand(contexts);
            return await this._commandProcessor.ExecuteCommandAsync(command).ConfigureAwait(false);
        }
    }
}
