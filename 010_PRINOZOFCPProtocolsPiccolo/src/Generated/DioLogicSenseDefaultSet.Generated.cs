/*
 * Codes logic sense as 0 to 3, where 0 leaves it unspecified.
 */
namespace PRINOZO.FCP.Protocols.Piccolo.Generated
{
    public enum DioLogicSenseDefaultSet
    {
        Unspecified = 0,
        ActiveLow = 1,
        ActiveHigh = 2,
        InferFromResistor = 3,
    }
}
