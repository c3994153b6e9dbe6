/*
 * Component factory that, for contexts FourSegmentModelStagesFactory accepts as four segment
 * models, builds an IModelCalculations holding one calculation per ModelCalculationType. Every
 * call to CreateComponent constructs new calculation objects, so created components share no
 * instances; Full and Hybrid2 each get their own AcousticOutput.
 */
using System;
using System.Collections.Generic;
using PRINOZO.Common.ComponentFramework;

namespace PRINOZO.Common.EAModel.Implementation.Factory
{
    /// <summary>
    /// Creates the calculations of the four segment model. They work on the stages of
    /// <see cref="FourSegmentModelStagesFactory"/>.
    /// </summary>
    public class FourSegmentModelCalculationsFactory : ComponentFactory<EAModelCreationContext>
    {
        /// <summary>
        /// Shares its acceptance test with the stages and spectrum provider factories, so all three
        /// components are created for exactly the same contexts.
        /// </summary>
        public override bool IsComponentSupportedFor(EAModelCreationContext context) => FourSegmentModelStagesFactory.IsFourSegmentModelFor(context);

        public override Type ComponentType => typeof(IModelCalculations);

        public override object CreateComponent(EAModelCreationContext context)
        {
            // The indexer initializer form assigns through the setter, so a repeated key would
            // silently keep only its last entry instead of throwing. A type missing from this
            // dictionary gets no calculation from this factory. ReceiverOutput is served by
            // ReceiverOutputLevel, which forwards to the model's ReceiverInput stage.
            return new ModelCalculations(new Dictionary<ModelCalculationType, IModelCalculation>
            {
                [ModelCalculationType.Full] = new AcousticOutput(),
                [ModelCalculationType.Hybrid2] = new AcousticOutput(),
                [ModelCalculationType.FullAnalog] = new FullAnalogWithoutSaturationConsideration(),
                [ModelCalculationType.MecoModel] = new InputToLevelDetectBroadband(),
                [ModelCalculationType.InputToLevelDetect] = new InputToLevelDetectPuretone(),
                [ModelCalculationType.MicrophoneInput] = new InputStageLevel(),
                [ModelCalculationType.ReceiverOutput] = new ReceiverOutputLevel(),
                [ModelCalculationType.MicrophoneCalibration] = new MicrophoneCalibrationFourSegmentCalculation(),
                [ModelCalculationType.CompressionThreshold] = new MECOThresholdFourSegment(),
                [ModelCalculationType.GainAtCompressionThresholdEtc] = new GainAtCompressionThresholdFourSegmentAcousticToDigitalDifference(),
                [ModelCalculationType.HiOutputLevelMinOclThresholdDbspl] = new HiOutputLevelMinOCLThresholdFourSegment_dBSPL(),
                [ModelCalculationType.AcousticMaximumStableOmniFBCOff] = new AcousticMaxStableGainOmniOff(),
                [ModelCalculationType.AcousticMaximumStableOmniFBCOn] = new AcousticMaxStableGainOmniOn(),
                [ModelCalculationType.AcousticMaximumStableDirectionalFBCOff] = new AcousticMaxStableGainDirOff(),
                [ModelCalculationType.AcousticMaximumStableDirectionalFBCOn] = new AcousticMaxStableGainDirOn(),
                [ModelCalculationType.AcousticMaximumStableHighFrequencyDirectionalFBCOff] = new AcousticMaxStableGainDirOffHighFrequency(),
                [ModelCalculationType.AcousticMaximumStableHighFrequencyDirectionalFBCOn] = new AcousticMaxStableGainDirOnHighFrequency(),
            });
        }
    }
}
