/*
 * Codes transition time from the fastest at 0 to the slowest at 3.
 */
namespace PRINOZO.FCP.Protocols.Piccolo.Generated
{
    public enum DriveStrengthDefaultSet
    {
        FastestTransitionTime = 0,
        FastTransitionTime = 1,
        SlowTransitionTime = 2,
        SlowestTransitionTime = 3,
    }
}
