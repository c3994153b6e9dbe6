using System;

namespace PRINOZO.Common.EAModel.Constants.Implementation
{
    /// <summary>
    /// Microphone sensitivities are measured at 1 Pa, which is 94 dB SPL.
    /// </summary>
    public class MicrophoneLevelUsedToMeasuredbV : IMicrophoneLevelUsedToMeasureDbv, IConstantSetProvider
    {
        public ConstantTargets ConstantTargets => ConstantTargets.All;

        public Type ConstantSetInterface => typeof(IMicrophoneLevelUsedToMeasureDbv);

        public double Value => 94d;
    }
}
