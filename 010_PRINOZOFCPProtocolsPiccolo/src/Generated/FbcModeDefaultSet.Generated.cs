/*
 * Chooses static mode at 0 or adaptive mode at 1.
 */
namespace PRINOZO.FCP.Protocols.Piccolo.Generated
{
    public enum FbcModeDefaultSet
    {
        Static = 0,
        Adaptive = 1,
    }
}
