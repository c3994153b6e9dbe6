/*
 * Contract for writing bytes to a characteristic by Uuid on a given programmer side; the
 * implementation here awaits the handler's send-and-wait call with a timeout.
 */
using System.Collections.Generic;
using System.Threading.Tasks;
using PRINOZO.FCP.Programmers.Connection.Gatt;
using PRINOZO.FCP.Programmers.RemoteProgramming;

namespace PRINOZO.FCP.Programmers.BLE.Remote.Programmer.Commands
{
    public interface IWriteToCharacteristicWithResponseCommand : IRemoteProgrammerCommand
    {
        Task WriteToCharacteristicWithResponseAsync(MessageSide side, Uuid characteristicUuid, IEnumerable<byte> data);
    }
}
