/*
 * BLE device connection that also raises ConnectionEstablished.
 */
using System;
using PRINOZO.FCP.Programmers.Connection;

namespace PRINOZO.FCP.Programmers.BLE.Remote.Device
{
	public interface IRemoteDeviceConnection : IBleDeviceConnection
	{
		event EventHandler ConnectionEstablished;
	}
}
