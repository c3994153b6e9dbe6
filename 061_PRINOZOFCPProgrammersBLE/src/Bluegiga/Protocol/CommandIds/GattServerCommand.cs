/*
 * Command codes within the GATT server class: write, read and read-type.
 */
namespace PRINOZO.FCP.Programmers.BLE.Bluegiga.Protocol.CommandIds
{
    //http://developer.bluegiga.com/modules/ble-stack-modules/gatt-server
    public enum GattServerCommand : byte
    {
        Write = 0x00,
        Read = 0x01,
        ReadType = 0x02
    }
}
