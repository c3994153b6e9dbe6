using System;
using PRINOZO.Common.ComponentFramework;
using PRINOZO.Common.EAModel.Constants.Implementation;

namespace PRINOZO.Common.EAModel.Implementation.Factory
{
    /// <summary>
    /// Creates the constants of the four segment model. Only the wireless family's set holds the
    /// compressor time constant offsets, so it serves the firmware that uses the new compressor.
    /// </summary>
    public class FourSegmentConstantSetFactory : ComponentFactory<EAModelCreationContext>
    {
        public override bool IsComponentSupportedFor(EAModelCreationContext context) => FourSegmentModelStagesFactory.IsFourSegmentModelFor(context);

        public override Type ComponentType => typeof(Constants.IConstantSet);

        public override object CreateComponent(EAModelCreationContext context)
        {
            return context.FirmwareConfigurationVersion.IsNewCompressorSupported
                ? new ConstantSetNP5BLEWireless(supportsNewCompressor: true)
                : new ConstantSetFourSegmentMECO();
        }
    }
}
