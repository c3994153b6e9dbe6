/*
 * Gives the three-gain target-match algorithm a concrete type that takes all of its behavior
 * unchanged from the base class.
 */
namespace PRINOZO.VirtualFitting.Services.TargetMatch.Implementation
{
    public class ThreeGain24ChannelTargetMatchAlgorithm : ThreeGainTargetMatchAlgorithmBase
    {
        public ThreeGain24ChannelTargetMatchAlgorithm(ITargetMatchFunctions targetMatchFunctions) : base(targetMatchFunctions)
        {
        }
    }
}
