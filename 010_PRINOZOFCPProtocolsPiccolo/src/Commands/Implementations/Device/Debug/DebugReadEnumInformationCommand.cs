/*
 * Reads debug information for one enum item, addressed by three indexes. The factory builds a
 * command typed to DebugEnumInformation, and the awaited processor result is returned to the
 * caller.
 */
using System;
using System.Threading.Tasks;
using PRINOZO.Common.ComponentFramework;
using PRINOZO.Common.Logging;
using PRINOZO.FCP.Protocols.Piccolo.Commands.Device.Debug;
using PRINOZO.FCP.Protocols.Piccolo.Factories.Device.Debug;

namespace PRINOZO.FCP.Protocols.Piccolo.Commands.Implementations.Device.Debug
{
    [Obsolete("Use myPiccoloProtocol.Services.Programming.Device.Debug.GetEnumInfoV1 instead.", false)]
    public class DebugReadEnumInformationCommand : IDebugReadEnumInformationCommand
    {
        [NeedsDependency]
        private readonly IPiccoloCommandProcessor _commandProcessor;
        [NeedsDependency]
        private readonly IDebugReadEnumInformationCommandFactory _commandFactory;

        public byte CommandCode => _commandFactory.CommandCode;
        public int CapabilityBitIndex => _commandFactory.CapabilityBitIndex;

        public async Task<DebugEnumInformation> ReadEnumInfoAsync(int contextIndex, int parameterIndex, int enumItemIndex)
        {
            // The context, parameter and item indexes go to the factory in that order, unchecked,
            // so negative values are passed on as given.
            var command = _commandFactory.CreateCommand(contextIndex, parameterIndex, enumItemIndex);
            // The result is awaited rather than returned directly, so an exception from building
            // the command is stored in the returned task instead of being thrown at the call.
            return await _commandProcessor.ExecuteCommandAsync(command).ConfigureAwait(false);
        }
    }
}
