/*
 * Builds the fixed set of remote programmer commands, each bound to the caller's message handler.
 */
using PRINOZO.FCP.Programmers.BLE.Remote.Programmer.Commands;
using PRINOZO.Common.Logging;
using System.Collections.Generic;

namespace PRINOZO.FCP.Programmers.BLE.Remote.Programmer
{
    public class RemoteProgrammerCommandFactory : IRemoteProgrammerCommandFactory
    {
        readonly ICategorizedLogger _log;

        public RemoteProgrammerCommandFactory(ICategorizedLogger? log)
        {
            // A null logger is replaced with the common logger bound to the
            // RemoteProgrammerConnection category, so _log is never null after construction.
            _log = log ?? Logger.Common().BindCategory("RemoteProgrammerConnection");
        }

        /// <summary>
        /// Returns a new list on each call, so command instances are not shared between handlers;
        /// only the read command receives the logger.
        /// </summary>
        public IList<IRemoteProgrammerCommand> GetSupportedCommands(IRemoteProgrammerMessageHandler messageHandler)
        {
            return new List<IRemoteProgrammerCommand>
            {
                new GetConnectedDeviceInformationCommand(messageHandler),
                new ReadFromCharacteristicCommand(messageHandler, _log),
                new WriteToCharacteristicCommand(messageHandler),
                new WriteToCharacteristicWithResponseCommand(messageHandler),
                new SubscribeToCharacteristicCommand(messageHandler)
            };
        }
    }
}
