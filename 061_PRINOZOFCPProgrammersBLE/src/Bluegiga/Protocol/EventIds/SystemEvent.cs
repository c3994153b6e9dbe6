/*
 * Event identifier bytes for system events: boot-ready and protocol error.
 */
namespace PRINOZO.FCP.Programmers.BLE.Bluegiga.Protocol.EventIds
{
	public enum SystemEvent : byte
	{
		DongleBootedAndReadyForCommands = 0x00,
		ProtocolErrorDetected = 0x06,
	}
}
