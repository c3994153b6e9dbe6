/*
 * Command codes within the generic access profile class, cast to a byte when a command is built;
 * code 0x01 has no member.
 */
namespace PRINOZO.FCP.Programmers.BLE.Bluegiga.Protocol.CommandIds
{
    //http://developer.bluegiga.com/modules/ble-stack-modules/generic-access-profile	
    public enum GapCommand : byte
    {
        SetPrivacyFlags = 0x00,
        Discover = 0x02,
        ConnectDirect = 0x03,
        EndProcedure = 0x04,
        ConnectSelective = 0x05,
        SetFiltering = 0x06,
        SetScanParameters = 0x07
    }

}
