/*
 * Contract that looks up a device connection by its string address.
 */
namespace PRINOZO.FCP.Programmers.Commands
{
    public interface IGetDeviceConnectionCommand
    {
        IDeviceConnection GetDeviceConnectionByAddress(string address);
    }
}
