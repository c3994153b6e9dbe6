/*
 * Carries PHY parameters for one connection: the transmit and receive PHY bitmasks and the
 * coded-PHY option, each typed by its own enum.
 */
using System;
using System.Net.NetworkInformation;

using Zenrovio.DALNOREN.NordicBLE.Communication;
using Zenrovio.DALNOREN.NordicBLE.Communication.Serial.NordicByteProtocol;

namespace Zenrovio.DALNOREN.NordicBLE.BLE.GAP
{
    /// <summary>
    /// Interface defining the C struct ble_gap_phy_params
    /// </summary>
    public interface IGAPPHYParams : IWireStructure
	{
		UInt16 ConnHandle { get; }
		BLEGAPPHYMask TxPHYMask { get; }
		BLEGAPPHYMask RxPHYMask { get; }
		BLEGAPLEPHYOptions PHYOpts { get; }
	}
}
