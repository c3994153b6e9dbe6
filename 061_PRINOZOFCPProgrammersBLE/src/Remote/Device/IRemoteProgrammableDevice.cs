using System.Threading.Tasks;
using PRINOZO.FCP.Programmers.Connection;

namespace PRINOZO.FCP.Programmers.BLE.Remote.Device
{
	/// <summary>
	/// Exposes the device connection created by a programmable device.
	/// </summary>
	public interface IRemoteProgrammableDevice : IProgrammableDevice
	{
		/// <summary>
		/// Opens the remote device connection.
		/// </summary>
		public Task<IRemoteDeviceConnection> OpenAsync();
	}
}
