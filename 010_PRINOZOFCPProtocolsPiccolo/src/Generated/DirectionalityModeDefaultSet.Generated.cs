/*
 * Codes seven directionality modes as 0 to 6: static, dynamic and adaptive, each plain or high
 * frequency, plus static omni at 2.
 */
namespace PRINOZO.FCP.Protocols.Piccolo.Generated
{
    public enum DirectionalityModeDefaultSet
    {
        StaticDirectional = 0,
        StaticHighFrequencyDirectional = 1,
        StaticOmni = 2,
        DynamicDirectional = 3,
        DynamicHighFrequencyDirectional = 4,
        AdaptiveDirectional = 5,
        AdaptiveHighFrequencyDirectional = 6,
    }
}
