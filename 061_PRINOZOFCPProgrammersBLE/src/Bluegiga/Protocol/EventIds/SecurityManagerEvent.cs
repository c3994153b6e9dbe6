/*
 * Event identifier bytes for security manager events: bonding failure and bond status.
 */
namespace PRINOZO.FCP.Programmers.BLE.Bluegiga.Protocol.EventIds
{
	public enum SecurityManagerEvent : byte
	{
		BondingFailed = 0x01,
		BondStatus    = 0x04,
	}
}
