/*
 * Contract for a command that writes a byte sequence to a characteristic, named by its Uuid, on a
 * given programmer side.
 */
using System.Collections.Generic;
using System.Threading.Tasks;
using PRINOZO.FCP.Programmers.Connection.Gatt;
using PRINOZO.FCP.Programmers.RemoteProgramming;

namespace PRINOZO.FCP.Programmers.BLE.Remote.Programmer.Commands
{
    public interface IWriteToCharacteristicCommand: IRemoteProgrammerCommand
    {
        Task WriteToCharacteristicAsync(MessageSide side, Uuid characteristicUuid, IEnumerable<byte> data);
    }
}
