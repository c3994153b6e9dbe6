/*
 * Codes safety times of 3, 5 and 7 hours as 1 to 3; 0 is infinite.
 */
namespace PRINOZO.FCP.Protocols.Piccolo.Generated
{
    public enum FastChargeSafetyTimeDefaultSet
    {
        Infinite = 0,
        e3Hours = 1,
        e5Hours = 2,
        e7Hours = 3,
    }
}
