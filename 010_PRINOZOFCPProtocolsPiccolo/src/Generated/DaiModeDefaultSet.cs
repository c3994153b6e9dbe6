/*
 * DAI mode codes; Disabled is 0 and so also the enum's default value.
 */
namespace PRINOZO.FCP.Protocols.Piccolo.Generated
{
    public enum DaiModeDefaultSet : int
    {
        Disabled = 0x0,
        Only = 0x1,
        StaticHa0Atten = 0x2,
        StaticHa6Atten = 0x3,
        StaticHa10Atten = 0x4,
        DynamicHa6Atten = 0x5,
        DynamicHa10Atten = 0x6,
    }
}
