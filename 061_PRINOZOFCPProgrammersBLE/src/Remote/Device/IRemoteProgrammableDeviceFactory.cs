/*
 * Factory that builds a remote programmable device for one side, given a logger, message handler,
 * MTU and a map from service UUIDs to characteristic UUIDs.
 */
using System.Collections.Generic;
using PRINOZO.Common.ComponentFramework.Data;
using PRINOZO.Common.Logging;
using PRINOZO.FCP.Programmers.Connection.Gatt;

namespace PRINOZO.FCP.Programmers.BLE.Remote.Device
{
	public interface IRemoteProgrammableDeviceFactory
	{
		IRemoteProgrammableDevice GetProgrammableDevice(
			ICategorizedLogger logger,
			IRemoteProgrammerMessageHandler messageHandler,
			Side side,
			int mtu,
			IDictionary<Uuid, IEnumerable<Uuid>> serviceAndCharacteristicDictionary
			);
	}
}
