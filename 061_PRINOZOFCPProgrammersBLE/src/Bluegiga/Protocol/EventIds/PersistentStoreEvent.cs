/*
 * Event identifier bytes for persistent store events; only the dump is defined.
 */
namespace PRINOZO.FCP.Programmers.BLE.Bluegiga.Protocol.EventIds
{
	public enum PersistentStoreEvent : byte
	{
		KeyValuePairDump	= 0x00,
	}
}
