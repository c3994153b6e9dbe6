/*
 * Names zero as the Invalid login handle; no other values are named.
 */
namespace PRINOZO.FCP.ProgrammerSDK.Speedport.Enums
{
    public enum LoginHandle
    {
        Invalid = 0
    }
    
}
