using PRINOZO.Common.ComponentFramework.Data;
using PRINOZO.FCP.Programmers;
using ProFit.RemoteProgramming.Interfaces;
using System.Threading;
using System.Threading.Tasks;

namespace ProFit.Framework.Communications.RemoteDeviceConnection
{
	/// <summary>
	/// Interface that defines how to provide information about the remote devices (e.g. programmer, NoahLink wireless, Bluetooth keys, etc.)
	/// </summary>
	public interface IRemoteDevicesInformationProvider
	{
		/// <summary>
		/// Gets the information of connected remote devices, like programmer, NoahLink wireless, Bluetooth keys, etc.
		/// </summary>
		/// <param name="cancellationToken">Cancellation token to stop the task if required.</param>
		/// <returns>The connected remote devices information.</returns>
		Task<IRemoteDevicesInformation> GetRemoteDevicesInformationAsync(CancellationToken cancellationToken);

		/// <summary>
		/// Reset the connection because the information received is invalid.
		/// </summary>
		void HandleRemoteDevicesInvalidInformation();
	}
}
