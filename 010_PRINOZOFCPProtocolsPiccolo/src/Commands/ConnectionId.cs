/*
 * Identifies a connection as a ushort. The eight wireless slots fill 0x08 to 0x0F, so slot n is 8
 * + n; for example, WirelessConnection3 = 0x0B.
 */
namespace PRINOZO.FCP.Protocols.Piccolo.Commands
{
    public enum ConnectionId : ushort
    {
        None = 0x00,
        Wired = 0x01,
        Dtmf = 0x02,
        WirelessConnection0 = 0x08,
        WirelessConnection1 = 0x09,
        WirelessConnection2 = 0x0A,
        WirelessConnection3 = 0x0B,
        WirelessConnection4 = 0x0C,
        WirelessConnection5 = 0x0D,
        WirelessConnection6 = 0x0E,
        WirelessConnection7 = 0x0F
    }
}
