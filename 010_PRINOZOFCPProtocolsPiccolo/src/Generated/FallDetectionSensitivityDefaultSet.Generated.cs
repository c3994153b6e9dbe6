/*
 * Codes fall detection sensitivity as low, normal and high, 0 to 2.
 */
namespace PRINOZO.FCP.Protocols.Piccolo.Generated
{
    public enum FallDetectionSensitivityDefaultSet
    {
        Low = 0,
        Normal = 1,
        High = 2,
    }
}
