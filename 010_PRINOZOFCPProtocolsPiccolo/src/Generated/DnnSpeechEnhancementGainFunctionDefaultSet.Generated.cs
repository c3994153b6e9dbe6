/*
 * Picks the speech enhancement gain function: direct at 0, bounded ramp at 1.
 */
namespace PRINOZO.FCP.Protocols.Piccolo.Generated
{
    public enum DnnSpeechEnhancementGainFunctionDefaultSet
    {
        Direct = 0,
        BoundedRamp = 1,
    }
}
