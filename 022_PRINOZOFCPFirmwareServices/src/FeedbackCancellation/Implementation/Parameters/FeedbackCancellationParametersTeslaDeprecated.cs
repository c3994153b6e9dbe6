/*
 * Holds a Tesla feedback-cancellation parameter set with the same fields, names and types as
 * FeedbackCancellationParametersTesla, plus three more: NoiseGeneratorLevel, FBCTwoTapFilterEnable
 * and VolumeControlEnable. It derives directly from CommonFeedbackCancellationParameters and not
 * from the Tesla class, so code typed against FeedbackCancellationParametersTesla or its
 * high-frequency subclass cannot take an instance of it.
 */
using PRINOZO.Common.Extensions.System;
using PRINOZO.Common.Parameters.MemoryModel;
using PRINOZO.Common.Serialization.Parameters.Attributes;
using PRINOZO.FCP.FirmwareServices.FeedbackCancellation.Implementation.Interfaces;

namespace PRINOZO.FCP.FirmwareServices.FeedbackCancellation.Implementation.Parameters
{
    public class FeedbackCancellationParametersTeslaDeprecated : CommonFeedbackCancellationParameters
    {
        [ParameterAssociation("AidType")]
        public int AidType;

        [ParameterAssociation("FBCInitializationComplete")]
        public bool FBCInitializationComplete;

        [ParameterAssociation("FeedbackCancellerAutoDelayEnable")]
        public bool FeedbackCancellerAutoDelayEnable;

        [ParameterAssociation("FBCInitAttempted")]
        public bool FBCInitAttempted;

        [ParameterAssociation("FBCInFieldBulkDelayComplete")]
        public bool FBCInFieldBulkDelayComplete;

        [ParameterAssociation("CalFBCFilterDelay")]
        public int CalFBCFilterDelay;

        /// <summary>
        /// Binds the same flat parameter name that GaltetoNoiseGeneratorLevelAccess reads and
        /// writes, whereas TeslaNoiseGeneratorLevelAccess uses TALNOMEXStimulusScalar, which
        /// neither Tesla parameter class binds.
        /// </summary>
        [ParameterAssociation("NoiseGeneratorLevel")]
        public double NoiseGeneratorLevel;

        [ParameterAssociation("FBCInitSecondAttempt")]
        public bool SecondAttempt;

        /// <summary>
        /// This flag and VolumeControlEnable below have no counterpart in
        /// FeedbackCancellationParametersTesla or the Piccolo class.
        /// </summary>
        [ParameterAssociation("FBCTwoTapFilterEnable")]
        public bool FBCTwoTapFilterEnable;

        [ParameterAssociation("FBCMSGOmniOff")]
        public double[] FBCMSGOmniOff;

        [ParameterAssociation("FBCMSGOmniOn")]
        public double[] FBCMSGOmniOn;

        [ParameterAssociation("FBCMSGDirOff")]
        public double[] FBCMSGDirOff;

        [ParameterAssociation("FBCMSGDirOn")]
        public double[] FBCMSGDirOn;

        [ParameterAssociation("CalDirFBCStaticFilter")]
        public double[] CalDirFBCStaticFilter;

        [ParameterAssociation("CalFBCStaticFilter")]
        public double[] CalFBCStaticFilter;

        [ParameterAssociation("CalDirFBCInitStaticFilter")]
        public double[] CalDirFBCInitStaticFilter;

        [ParameterAssociation("CalDirFBCInitStaticFilterNormalization")]
        public int CalDirFBCInitStaticFilterNormalization;

        [ParameterAssociation("CalFBCInitStaticFilter")]
        public double[] CalFBCInitStaticFilter;

        [ParameterAssociation("CalFBCInitStaticFilterNormalization")]
        public int CalFBCInitStaticFilterNormalization;

        [ParameterAssociation("CalAdaptBeam_RearSteeringVector")]
        public double[] CalAdaptBeamRearSteeringVector;

        [ParameterAssociation("AdaptBeam_BetaInit")]
        public double AdaptBeamBetaInit;

        [ParameterAssociation("CalAdaptBeam_FracGainComp")]
        public double[] CalAdaptBeamFracGainComp;

        [ParameterAssociation("CalAdaptBeam_GainCompShift")]
        public int CalAdaptBeamGainCompShift;

        [ParameterAssociation("TalnoMexStimulusDurationInBlock")]
        public int TalnoMexStimulusDurationInBlock;

        [ParameterAssociation("VolumeControlEnable")]
        public bool VolumeControlEnable;

        [ParameterAssociation("VolumeControlPosition")]
        public int VolumeControlPosition;

        [ParameterAssociation("NumberOfMECOChannels")]
        public int NumberOfMECOChannels;

        [ParameterAssociation("ProductionGainAdjust")]
        public double[] ProductionGainAdjust;

        [ParameterAssociation("FOGShaping")]
        public double[] FOGShaping;

        [ParameterAssociation("GTK1")]
        public double[] GTK1;

        [ParameterAssociation("AECMusicGTK1")]
        public double[] AECMusicGTK1;
    }
}
