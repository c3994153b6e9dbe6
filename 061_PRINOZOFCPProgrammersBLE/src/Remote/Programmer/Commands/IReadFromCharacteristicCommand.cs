using System.Threading.Tasks;
using PRINOZO.FCP.Programmers.Connection.Gatt;
using PRINOZO.FCP.Programmers.RemoteProgramming;

namespace PRINOZO.FCP.Programmers.BLE.Remote.Programmer.Commands
{
    public interface IReadFromCharacteristicCommand : IRemoteProgrammerCommand
    {
        /// <summary>
        /// Reads the value of a characteristic of the device on the given side.
        /// </summary>
        Task<byte[]> ReadFromCharacteristicAsync(MessageSide side, Uuid characteristicUuid);
    }
}
