/*
 * Holds the Tesla feedback-cancellation parameter set as public fields on top of the members
 * inherited from CommonFeedbackCancellationParameters. Each field is bound by its
 * ParameterAssociation attribute to a parameter with a single flat name, whereas the Piccolo
 * parameter classes address parameters by group and name. Arrays are plain double[] and counts and
 * indexes are int. FeedbackCancellationParametersTeslaWithHighFrequency derives from this class
 * and adds two optional high-frequency curves.
 */
using PRINOZO.Common.Extensions.System;
using PRINOZO.Common.Parameters.MemoryModel;
using PRINOZO.Common.Serialization.Parameters.Attributes;
using PRINOZO.FCP.FirmwareServices.FeedbackCancellation.Implementation.Interfaces;

namespace PRINOZO.FCP.FirmwareServices.FeedbackCancellation.Implementation.Parameters
{
    public class FeedbackCancellationParametersTesla : CommonFeedbackCancellationParameters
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
        /// The binding comes from the attribute string, not the field name, so this field reads
        /// FBCInitSecondAttempt even though its name drops the FBCInit prefix.
        /// </summary>
        [ParameterAssociation("FBCInitSecondAttempt")]
        public bool SecondAttempt;

        /// <summary>
        /// These four arrays carry the curves that the Piccolo class binds to
        /// MaximumStableGainOmniFbcOff, OmniFbcOn, DirectionalFbcOff and DirectionalFbcOn.
        /// </summary>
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

        /// <summary>
        /// The parameter name keeps the underscore after CalAdaptBeam while the field name drops
        /// it, as do the FracGainComp and GainCompShift fields below.
        /// </summary>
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

        [ParameterAssociation("VolumeControlPosition")]
        public int VolumeControlPosition;

        /// <summary>
        /// Here the channel count is a bound parameter that is read like any other field, whereas
        /// the Piccolo class fixes it at 24.
        /// </summary>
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
