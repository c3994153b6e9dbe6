namespace Zenrovio.DALNOREN.NordicBLE.Communication
{
	/// <summary>
	/// Flags meant to be ORed, e.g. 1M plus 2M gives 0x03; the ANY value sets all four low bits,
	/// one more than the three named PHYs.
	/// </summary>
	public enum BLEGAPPHYMask : byte
	{
		/// <summary>Bit specifying if LE 1M PHY should be used in mask.</summary>
		BLE_GAP_LE_PHY_1M_MASK = 0x01,

		/// <summary>Bit specifying if LE 2M PHY should be used in mask.</summary>
		BLE_GAP_LE_PHY_2M_MASK = 0x02,

		/// <summary>Bit specifying if LE Coded PHY should be used in mask.</summary>
		BLE_GAP_LE_PHY_CODED_MASK = 0x04,

		/// <summary>Bitmask of all PHYs supported if BLE_GAP_PHY_MASK_FEATURE_PENDING is not set, otherwise bitmask of all PHYs supported and pending.</summary>
		BLE_GAP_LE_PHY_ANY_MASK = 0x0F,
	}
}
