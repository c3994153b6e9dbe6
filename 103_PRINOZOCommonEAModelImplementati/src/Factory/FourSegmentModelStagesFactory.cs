using System;
using PRINOZO.Common.ComponentFramework;
using PRINOZO.Common.ComponentFramework.Data;
using PRINOZO.Common.Definition.FirmwareStructures;
using PRINOZO.Common.EAModel.Implementation.AcousticModel;
using PRINOZO.Common.EAModel.Implementation.ElectricalFirmware;

namespace PRINOZO.Common.EAModel.Implementation.Factory
{
    /// <summary>
    /// Creates the full four segment model: the stages from the microphone to the ear, in the order
    /// of <see cref="ModelStageType"/>. The stages work on the 100 Hz input grid.
    /// </summary>
    public class FourSegmentModelStagesFactory : ComponentFactory<EAModelCreationContext>
    {
        /// <summary>
        /// The four segment model serves the platforms from Lamarr on; an unknown platform has none.
        /// </summary>
        internal static bool IsFourSegmentModelFor(EAModelCreationContext context)
        {
            var version = context.FirmwareConfigurationVersion;
            return version != null
                   && version.FirmwarePlatform != FirmwarePlatform.Unknown
                   && version.SupportsFourSegmentEAModel();
        }

        public override bool IsComponentSupportedFor(EAModelCreationContext context) => IsFourSegmentModelFor(context);

        public override Type ComponentType => typeof(IModelStageCollection);

        public override object CreateComponent(EAModelCreationContext context)
        {
            var inputDefinition = SpectrumDefinition.Broadband100;
            return new ModelStageCollection(new IModelStage[]
            {
                new MicrophoneOutputLevelStage(),
                new FirmwareInputStage(),
                new FirmwareTotalInput24Stage(),
                new FirmwareInputPowerWidebandStage(inputDefinition),
                new FastLogMeanWidebandStage(inputDefinition),
                new MECGainStage(context.FirmwareConfigurationVersion.IsNewCompressorSupported),
                new OCLChannelGainStage(),
                new FirmwareOutputWidebandStage(inputDefinition),
                new ModelCorrectionStage(),
                new ReceiverOutputLevelStage(),
                new AcousticOutputLevelStage(),
            });
        }
    }
}
