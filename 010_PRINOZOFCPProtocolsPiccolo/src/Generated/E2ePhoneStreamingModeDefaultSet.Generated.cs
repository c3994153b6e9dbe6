/*
 * Codes phone streaming roles as 0 to 3, where 0 turns streaming off.
 */
namespace PRINOZO.FCP.Protocols.Piccolo.Generated
{
    public enum E2ePhoneStreamingModeDefaultSet
    {
        Disabled = 0,
        Master = 1,
        Slave = 2,
        SlavePlusMic = 3,
    }
}
