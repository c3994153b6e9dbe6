/*
 * Codes resistor choices as 0 to 4, where 0 means none is fitted.
 */
namespace PRINOZO.FCP.Protocols.Piccolo.Generated
{
    public enum DioResistorDefaultSet
    {
        None = 0,
        e250KPullUp = 1,
        e60KPullUp = 2,
        e1KPullUp = 3,
        e60KPullDown = 4,
    }
}
