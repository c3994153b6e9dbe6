/*
 * Command codes within the Connection class. The disconnected event shares this numbering, and
 * codes 0x05 and 0x06 have no member.
 */
namespace PRINOZO.FCP.Programmers.BLE.Bluegiga.Protocol.CommandIds
{
    public enum ConnectionCommand : byte
    {
        Disconnect = 0x00,
        GetRssi = 0x01,
        NegotiateConnectionParameters = 0x02, //same as /http://developer.bluegiga.com/modules/ble-stack-modules/connection
        ExchangeVersions = 0x03,
        DisconnectedEvent = 0x04,
        GetStatus = 0x07
    }
}
