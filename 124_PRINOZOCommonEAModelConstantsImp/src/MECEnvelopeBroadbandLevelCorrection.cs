using System;

namespace PRINOZO.Common.EAModel.Constants.Implementation
{
    /// <summary>
    /// The channel detector reads broadband input as summed power, which needs no correction.
    /// </summary>
    public class MECEnvelopeBroadbandLevelCorrection : IMECEnvelopeBroadbandLevelCorrection, IConstantSetProvider
    {
        public ConstantTargets ConstantTargets => ConstantTargets.All;

        public Type ConstantSetInterface => typeof(IMECEnvelopeBroadbandLevelCorrection);

        public double Value => 0d;
    }
}
