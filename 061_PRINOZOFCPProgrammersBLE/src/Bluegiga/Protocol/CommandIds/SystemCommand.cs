/*
 * Command codes within the system class. The numbering has gaps, so GetConnections is 0x06 and the
 * whitelist commands run from 0x0A to 0x0C.
 */
namespace PRINOZO.FCP.Programmers.BLE.Bluegiga.Protocol.CommandIds
{
    //http://developer.bluegiga.com/modules/ble-stack-modules/system
    public enum SystemCommand : byte
    {
        Reset = 0x00,
        Hello = 0x01,
        GetAddress = 0x02,
        GetConnections = 0x06,
        GetInfo = 0x08,
        WhiteListAppend = 0x0a,		//http://developer.bluegiga.com/ble-tutorials/using-whitelisting-enhanced-filtering-ble-indoor-positioning-system
        WhiteListRemove = 0x0b,
        WhiteListClear = 0x0c
    }
}
