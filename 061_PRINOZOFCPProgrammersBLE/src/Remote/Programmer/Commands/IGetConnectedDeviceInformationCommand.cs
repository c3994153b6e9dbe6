using System.Threading.Tasks;
using PRINOZO.FCP.Programmers.BLE.Remote.Messages;

namespace PRINOZO.FCP.Programmers.BLE.Remote.Programmer.Commands
{
    public interface IGetConnectedDeviceInformationCommand : IRemoteProgrammerCommand
    {
        /// <summary>
        /// Asks the remote programmer which left and right devices are connected.
        /// </summary>
        Task<IGetConnectedDeviceInformationMessage> GetConnectedDeviceInformationAsync();
    }
}
