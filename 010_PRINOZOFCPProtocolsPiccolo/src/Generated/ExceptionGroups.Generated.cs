/*
 * Names exception groups 0, 16 and 32; other values stay unnamed.
 */
namespace PRINOZO.FCP.Protocols.Piccolo.Generated
{
    public enum ExceptionGroups
    {
        General = 0,
        EzairoCfx = 16,
        EzairoCm3 = 32,
    }
}
