using System;
using PRINOZO.Common.ComponentFramework;

namespace PRINOZO.Common.EAModel.Implementation.Factory
{
    /// <summary>
    /// Creates the microphone calibration, which the model computes from its own calibration
    /// calculation.
    /// </summary>
    public class MicrophoneCalibrationFactory : ComponentFactory<EAModelCreationContext>
    {
        public override bool IsComponentSupportedFor(EAModelCreationContext context) => FourSegmentModelStagesFactory.IsFourSegmentModelFor(context);

        public override Type ComponentType => typeof(IMicrophoneCalibration);

        public override object CreateComponent(EAModelCreationContext context) => new MicrophoneCalibration();
    }
}
