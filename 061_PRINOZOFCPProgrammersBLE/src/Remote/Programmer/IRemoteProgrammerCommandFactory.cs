using System.Collections.Generic;
using PRINOZO.FCP.Programmers.BLE.Remote.Programmer.Commands;

namespace PRINOZO.FCP.Programmers.BLE.Remote.Programmer
{
    public interface IRemoteProgrammerCommandFactory
    {
        /// <summary>
        /// The commands of a remote programmer connection, each sending through the given handler.
        /// </summary>
        IList<IRemoteProgrammerCommand> GetSupportedCommands(IRemoteProgrammerMessageHandler messageHandler);
    }
}
