/*
 * Event identifier bytes for GAP events; only scan response is defined.
 */
namespace PRINOZO.FCP.Programmers.BLE.Bluegiga.Protocol.EventIds
{
	public enum GapEvent : byte
	{
		ScanResponse		= 0x00,
	}
}
