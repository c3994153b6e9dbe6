/*
 * Command codes for the GATT client class, numbered 0x00 to 0x0B without gaps. They cover
 * discovery, reads, writes with and without response, indication acknowledgement, and long reads
 * and writes.
 */
using System.Linq;

namespace PRINOZO.FCP.Programmers.BLE.Bluegiga.Protocol.CommandIds
{
    //http://developer.bluegiga.com/modules/ble-stack-modules/attribute-client
    public enum GattClientCommand : byte
    {
        FindByTypeValue = 0x00,
        DiscoverServiceHandleRange = 0x01,
        ReadAttributeByType = 0x02,
        FindInformation = 0x03,
        ReadByHandle = 0x04,
        WriteWithResponse = 0x05,
        WriteWithoutResponse = 0x06,
        AcknowledgeIndication = 0x07,           //stuff from developer.bluegiga.com/ble-tutorials/writing-gatt-data-ios
        ReadLong = 0x08,
        PrepareWriteLong = 0x09,
        ExecuteWriteLong = 0x0a,
        ReadMultipleAttributes = 0x0b
    }

}
