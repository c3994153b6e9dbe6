using System;
using System.Threading.Tasks;
using PRINOZO.Common.ComponentFramework;
using PRINOZO.FCP.Programmers.RemoteProgramming;

namespace PRINOZO.FCP.Programmers.BLE.Remote
{
	/// <summary>
	/// Sends remote programming messages and raises events for device changes that arrive from the
	/// remote side.
	/// </summary>
	public interface IRemoteProgrammerMessageHandler : IComponentContainer
	{
		/// <summary>
		/// Raised when a remote device connects.
		/// </summary>
		event EventHandler<DeviceConnectedEventArgs> DeviceConnected;
		/// <summary>
		/// Raised when a remote device disconnects.
		/// </summary>
		event EventHandler<DeviceDisconnectedEventArgs> DeviceDisconnected;
		/// <summary>
		/// Raised when a characteristic value changes on a remote device.
		/// </summary>
		event EventHandler<DeviceCharacteristicChangedEventArgs> CharacteristicChanged;
		/// <summary>
		/// Raised before the programmer disconnects.
		/// </summary>
		event EventHandler ProgrammerDisconnecting;

		/// <returns> Enqueued when the transport has taken the serial bytes out of the pipeline and finished serializing it.</returns>
		Task SendMessageWithoutResponseAsync(ITypedMessage messageToSend);

		/// <returns> A task that completes when the response to the sent message is received.</returns>
		Task<T> SendMessageAndWaitForResponseAsync<T>(TimeSpan timeout, ITypedMessage messageToSend)
			where T : ITypedMessage;
	}
}
