/*
 * Three aid states: UninitializedHybrid is 0, BrandedForManufacturing is 1, and
 * FinalProgramShipSettings is fixed at 8, so 2 through 7 are unused.
 */
namespace ProFit.Framework.Communications
{
    public enum AidState
    {
        UninitializedHybrid,
        BrandedForManufacturing,
        FinalProgramShipSettings = 8,
    }
}
