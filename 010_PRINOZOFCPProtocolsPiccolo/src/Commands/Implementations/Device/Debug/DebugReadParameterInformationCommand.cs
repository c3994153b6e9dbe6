/*
 * Reads debug information about one parameter within one context. The factory builds a command
 * typed to ParameterDebugInformation, and the processor's awaited result is returned.
 */
using System.Threading.Tasks;
using PRINOZO.Common.ComponentFramework;
using PRINOZO.Common.Logging;
using PRINOZO.FCP.Protocols.Piccolo.Commands.Device.Debug;
using PRINOZO.FCP.Protocols.Piccolo.Factories.Device.Debug;

namespace PRINOZO.FCP.Protocols.Piccolo.Commands.Implementations.Device.Debug
{
    /// <summary>
    /// The attribute is fully qualified because this file has no using directive for System, so a
    /// bare Obsolete would not resolve.
    /// </summary>
    [global::System.Obsolete("Use myPiccoloProtocol.Services.Programming.Device.Debug.GetParameterInfoV1 instead.", false)]
    public class DebugReadParameterInformationCommand : IDebugReadParameterInformationCommand
    {
        [NeedsDependency]
        private readonly IPiccoloCommandProcessor _commandProcessor;
        [NeedsDependency]
        private readonly IDebugReadParameterInformationCommandFactory _commandFactory;

        public byte CommandCode => _commandFactory.CommandCode;
        public int CapabilityBitIndex => _commandFactory.CapabilityBitIndex;

        public async Task<ParameterDebugInformation> ReadParameterInfoAsync(int contextId, int parameterId)
        {
            // contextId and parameterId go to the factory unchecked, in that order. Awaiting
            // inside an async method places any CreateCommand exception in the returned task.
            IPiccoloCommand<ParameterDebugInformation> command = _commandFactory.CreateCommand(contextId, parameterId);
            return await _commandProcessor.ExecuteCommandAsync(command).ConfigureAwait(false);
        }
    }
}
