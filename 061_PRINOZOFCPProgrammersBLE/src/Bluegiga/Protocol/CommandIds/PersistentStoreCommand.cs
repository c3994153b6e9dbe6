/*
 * Persistent store command codes; 0x02 has no member, so the save code starts at 0x03.
 */
namespace PRINOZO.FCP.Programmers.BLE.Bluegiga.Protocol.CommandIds
{
    //http://developer.bluegiga.com/modules/ble-stack-modules/persistent-store
    public enum PersistentStoreCommand : byte
    {
        Defrag = 0x00,
        DumpAllKeyValuePairs = 0x01,
        SaveKeyValuePair = 0x03,
        LoadKeyValuePair = 0x04,
        EraseKeyValuePair = 0x05
    }
}
