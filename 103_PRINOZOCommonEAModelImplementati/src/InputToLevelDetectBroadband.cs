using PRINOZO.Common.ComponentFramework.Data;

namespace PRINOZO.Common.EAModel.Implementation
{
    /// <summary>
    /// Calculates, for a certain broadband input spectrum, the level at each 32chf and 16chf frequency (in dB SPL)
    /// </summary>
    public class InputToLevelDetectBroadband : InputToLevelDetect
    {
        /// <summary>
        /// Treats the whole spectrum as broadband, so the compressor time-constant offset applies.
        /// </summary>
        public override Spectrum ProcessTowardsEar(Spectrum input, MecoModelInputSource modelInputSource, ref IntermediateModelData intermediateModelData)
        {
            return ProcessTowardsEarInternal(input, modelInputSource, true);
        }
    }
}
