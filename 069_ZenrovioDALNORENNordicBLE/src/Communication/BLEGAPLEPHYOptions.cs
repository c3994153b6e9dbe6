using System;

namespace Zenrovio.DALNOREN.NordicBLE.Communication
{
	/// <summary>
	/// Only applies when the coded PHY bit is set in the mask; any other mask ignores it.
	/// </summary>
	public enum BLEGAPLEPHYOptions : UInt16
	{
		/// <summary>No preference about coding scheme when using the LE Coded PHY. Can only be used for the preferred coding scheme when specifying BLE_GAP_PHY_CODED_MASK in the PHY mask used for PHY Update Requests. The Core specification does not specify an option to have no preference for a PHY mask when both the BLE_GAP_PHY_1M_MASK or BLE_GAP_PHY_2M_MASK options are not used.</summary>
		BLE_GAP_LE_PHY_CODED_ANY = 0x00,

		/// <summary>Prefer the S=2 coding scheme for the LE Coded PHY when transmitting on the LE Coded PHY.</summary>
		BLE_GAP_LE_PHY_CODED_S2 = 0x01,

		/// <summary>Prefer the S=8 coding scheme for the LE Coded PHY when transmitting on the LE Coded PHY.</summary>
		BLE_GAP_LE_PHY_CODED_S8 = 0x02,
	}
}
