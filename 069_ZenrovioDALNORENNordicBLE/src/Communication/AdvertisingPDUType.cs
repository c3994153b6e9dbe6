/*
 * Lists the advertising PDU kinds that a discovery report can carry, with values 0x00 to 0x04.
 */
namespace Zenrovio.DALNOREN.NordicBLE.Communication
{
	public enum AdvertisingPDUType
	{
		ConnectableUndirected = 0x00,
		ConnectableDirected = 0x01,
		ScannableUndirected = 0x02,
		NonConnectableUndirected = 0x03,
		ScanRSP = 0x04,
	}
}
