/*
 * Defines host-stack error codes in two parts. The first is a source base per layer, from 0x100 to
 * 0x600. The second is a one-byte code from 1 to 31.
 */
namespace Zenrovio.DALNOREN.NordicBLE.Communication
{
	/// <summary>
	/// Every base leaves the low byte zero, so adding a one-byte code keeps sources apart; for
	/// example, 0x200 plus 0x0D gives 0x20D.
	/// </summary>
	public enum BLEErrorSource : ushort
	{
		BLE_HS_ERR_ATT_BASE = 0x100,
		BLE_HS_ERR_HCI_BASE = 0x200,
		BLE_HS_ERR_L2C_BASE = 0x300,
		BLE_HS_ERR_SM_US_BASE = 0x400,
		BLE_HS_ERR_SM_PEER_BASE = 0x500,
		BLE_HS_ERR_HW_BASE = 0x600,
	}

	/// <summary>
	/// The codes are backed by byte and run consecutively from 1 to 31, and no member has the value
	/// zero.
	/// </summary>
	public enum BLEErrorCodes : byte
	{
		BLE_HS_EAGAIN = 1,
		BLE_HS_EALREADY = 2,
		BLE_HS_EINVAL = 3,
		BLE_HS_EMSGSIZE = 4,
		BLE_HS_ENOENT = 5,
		BLE_HS_ENOMEM = 6,
		BLE_HS_ENOTCONN = 7,
		BLE_HS_ENOTSUP = 8,
		BLE_HS_EAPP = 9,
		BLE_HS_EBADDATA = 10,
		BLE_HS_EOS = 11,
		BLE_HS_ECONTROLLER = 12,
		BLE_HS_ETIMEOUT = 13,
		BLE_HS_EDONE = 14,
		BLE_HS_EBUSY = 15,
		BLE_HS_EREJECT = 16,
		BLE_HS_EUNKNOWN = 17,
		BLE_HS_EROLE = 18,
		BLE_HS_ETIMEOUT_HCI = 19,
		BLE_HS_ENOMEM_EVT = 20,
		BLE_HS_ENOADDR = 21,
		BLE_HS_ENOTSYNCED = 22,
		BLE_HS_EAUTHEN = 23,
		BLE_HS_EAUTHOR = 24,
		BLE_HS_EENCRYPT = 25,
		BLE_HS_EENCRYPT_KEY_SZ = 26,
		BLE_HS_ESTORE_CAP = 27,
		BLE_HS_ESTORE_FAIL = 28,
		BLE_HS_EPREEMPTED = 29,
		BLE_HS_EDISABLED = 30,
		BLE_HS_ESTALLED = 31,
	}
}
