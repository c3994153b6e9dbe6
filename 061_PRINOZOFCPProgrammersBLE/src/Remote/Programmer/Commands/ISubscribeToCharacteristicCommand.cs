/*
 * Contract for a command that asks, for a given programmer side, to subscribe to notifications
 * from a characteristic named by its Uuid.
 */
using System.Threading.Tasks;
using PRINOZO.FCP.Programmers.Connection.Gatt;
using PRINOZO.FCP.Programmers.RemoteProgramming;

namespace PRINOZO.FCP.Programmers.BLE.Remote.Programmer.Commands
{
    public interface ISubscribeToCharacteristicCommand: IRemoteProgrammerCommand
    {
        Task SubscribeToCharacteristicNotificationsAsync(MessageSide side, Uuid characteristicUuid);
    }
}
