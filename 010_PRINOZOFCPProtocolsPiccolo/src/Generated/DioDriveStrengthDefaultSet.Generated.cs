/*
 * Codes the drive strengths 1X, 2X, 4X and 8X as 0 to 3.
 */
namespace PRINOZO.FCP.Protocols.Piccolo.Generated
{
    public enum DioDriveStrengthDefaultSet
    {
        e1X = 0,
        e2X = 1,
        e4X = 2,
        e8X = 3,
    }
}
