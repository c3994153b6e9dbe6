/*
 * Holds a shared two-byte default wireless status in a public, writable static array.
 */
namespace PRINOZO.FCP.Protocols.SSI.Wireless
{
    public static class CommonWirelessStatus
    {
        public static byte[] DefaultWirelessStatus = { 0x00, 0x01 };
    }
}
