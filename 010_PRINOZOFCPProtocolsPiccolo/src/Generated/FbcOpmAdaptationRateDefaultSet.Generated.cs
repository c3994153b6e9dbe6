/*
 * Codes rates of 2500, 5000 and 7500 degrees per second as 0 to 2.
 */
namespace PRINOZO.FCP.Protocols.Piccolo.Generated
{
    public enum FbcOpmAdaptationRateDefaultSet
    {
        e2500DegreesPerSecond = 0,
        e5000DegreesPerSecond = 1,
        e7500DegreesPerSecond = 2,
    }
}
