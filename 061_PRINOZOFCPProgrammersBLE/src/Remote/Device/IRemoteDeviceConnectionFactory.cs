/*
 * Factory that builds a remote device connection from a logger, message handler, side, MTU, and a
 * map from service UUIDs to characteristic UUIDs.
 */
using System.Collections.Generic;
using PRINOZO.Common.ComponentFramework.Data;
using PRINOZO.Common.Logging;
using PRINOZO.FCP.Programmers.Connection.Gatt;

namespace PRINOZO.FCP.Programmers.BLE.Remote.Device
{
	public interface IRemoteDeviceConnectionFactory
	{
		IRemoteDeviceConnection GetRemoteDeviceConnection(
			ICategorizedLogger logger,
			IRemoteProgrammerMessageHandler messageHandler,
			Side side,
			int mtu,
			IDictionary<Uuid, IEnumerable<Uuid>> servicesAndCharacteristics);
	}
}
