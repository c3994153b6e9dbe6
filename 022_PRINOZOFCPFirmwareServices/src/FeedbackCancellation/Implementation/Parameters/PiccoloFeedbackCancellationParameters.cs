/*
 * Binds the Piccolo feedback-cancellation parameters as auto-properties to device parameters
 * addressed by group and name, across the System, FbcCalibration, FbcCalibrationResults,
 * MemoryGlobal, Characterization, Memory1 and LiveControl groups. Property names mostly match the
 * Tesla field names, while the device names differ, for example FbcFilterDelay for
 * CalFBCFilterDelay. Several types also differ from the Tesla fields: arrays are IList<double>,
 * AidType is a string, and CalFBCFilterDelay, CalAdaptBeamGainCompShift and
 * TalnoMexStimulusDurationInBlock are double.
 */
using System.Collections.Generic;
using PRINOZO.Common.Extensions.System;
using PRINOZO.Common.Parameters.MemoryModel;
using PRINOZO.Common.Serialization.Parameters.Attributes;
using PRINOZO.FCP.FirmwareServices.FeedbackCancellation.Implementation.Interfaces;

namespace PRINOZO.FCP.FirmwareServices.FeedbackCancellation.Implementation.Parameters
{
    public class PiccoloFeedbackCancellationParameters : IPiccoloFeedbackCancellationParameters
    {
        /// <summary>
        /// The Tesla classes hold AidType as an int, so any code that compares aid types across
        /// families must convert between the two.
        /// </summary>
        [ParameterAssociation("System", "AidType")]
        public string AidType { get; set; }

        [ParameterAssociation("System", "FbcInitializationCompleted")]
        public bool FBCInitializationComplete { get; set; }

        [ParameterAssociation("System", "FbcAutoBulkDelayEnable")]
        public bool FeedbackCancellerAutoDelayEnable { get; set; }

        [ParameterAssociation("System", "FbcInitializationAttempted")]
        public bool FBCInitAttempted { get; set; }

        [ParameterAssociation("FbcCalibration", "FbcBulkDelayCompleted")]
        public bool FBCInFieldBulkDelayComplete { get; set; }

        [ParameterAssociation("MemoryGlobal", "FbcFilterDelay")]
        public double CalFBCFilterDelay { get; set; }

        [ParameterAssociation("System", "FbcInitializationSecondAttempt")]
        public bool SecondAttempt { get; set; }

        [ParameterAssociation("Characterization", "MaximumStableGainOmniFbcOff")]
        public IList<double> FBCMSGOmniOff { get; set; }

        [ParameterAssociation("Characterization", "MaximumStableGainOmniFbcOn")]
        public IList<double> FBCMSGOmniOn { get; set; }

        [ParameterAssociation("Characterization", "MaximumStableGainDirectionalFbcOff")]
        public IList<double> FBCMSGDirOff { get; set; }

        [ParameterAssociation("Characterization", "MaximumStableGainDirectionalFbcOn")]
        public IList<double> FBCMSGDirOn { get; set; }

        /// <summary>
        /// Both high-frequency curves are optional here in the base Piccolo class, whereas Tesla
        /// devices get them only through FeedbackCancellationParametersTeslaWithHighFrequency.
        /// </summary>
        [ParameterAssociation("Characterization", "MaximumStableGainHighFrequencyDirectionalFbcOff", Required = false)]
        public IList<double> FBCMSGHFDirOff { get; set; }

        [ParameterAssociation("Characterization", "MaximumStableGainHighFrequencyDirectionalFbcOn", Required = false)]
        public IList<double> FBCMSGHFDirOn { get; set; }

        [ParameterAssociation("MemoryGlobal", "FbcDirectionalStaticFilter")]
        public IList<double> CalDirFBCStaticFilter { get; set; }

        [ParameterAssociation("MemoryGlobal", "FbcOmniStaticFilter")]
        public IList<double> CalFBCStaticFilter { get; set; }

        /// <summary>
        /// The static-filter names used by the Tesla fields map here onto the directional and omni
        /// microphone feedback signals and their normalizations.
        /// </summary>
        [ParameterAssociation("FbcCalibrationResults", "DirectionalityMicFeedbackSignal")]
        public IList<double> CalDirFBCInitStaticFilter { get; set; }

        [ParameterAssociation("FbcCalibrationResults", "DirectionalityMicFeedbackSignalNormalization")]
        public int CalDirFBCInitStaticFilterNormalization { get; set; }

        [ParameterAssociation("FbcCalibrationResults", "OmniMicFeedbackSignal")]
        public IList<double> CalFBCInitStaticFilter { get; set; }

        [ParameterAssociation("FbcCalibrationResults", "OmniMicFeedbackSignalNormalization")]
        public int CalFBCInitStaticFilterNormalization { get; set; }

        [ParameterAssociation("MemoryGlobal", "DirectionalityRearSteeringVector")]
        public IList<double> CalAdaptBeamRearSteeringVector{ get; set; }

        [ParameterAssociation("MemoryGlobal", "DirectionalityBetaInit")]
        public double AdaptBeamBetaInit { get; set; }

        [ParameterAssociation("MemoryGlobal", "DirectionalityFractionalGainCompensation")]
        public IList<double> CalAdaptBeamFracGainComp { get; set; }

        /// <summary>
        /// This property is bound to DirectionalityGainCompensation and typed double, whereas the
        /// Tesla field of the same name is an int bound to CalAdaptBeam_GainCompShift.
        /// </summary>
        [ParameterAssociation("MemoryGlobal", "DirectionalityGainCompensation")]
        public double CalAdaptBeamGainCompShift { get; set; }

        [ParameterAssociation("FbcCalibration", "FbcStimulusDuration")]
        public double TalnoMexStimulusDurationInBlock { get; set; }

        /// <summary>
        /// These four bulk-delay estimate and count members have no counterpart in either Tesla
        /// parameter class.
        /// </summary>
        [ParameterAssociation("FbcCalibration", "FbcBulkDelayPreviousEstimate")]
        public double CalFBCBulkDelayPrevMean { get; set; }

        [ParameterAssociation("FbcCalibration", "FbcBulkDelayEstimate")]
        public double CalFBCBulkDelayCurrentMean { get; set; }

        [ParameterAssociation("FbcCalibration", "FbcBulkDelayInFieldCount")]
        public int CalFBCBulkDelayInFieldCount { get; set; }

        [ParameterAssociation("FbcCalibration", "FbcBulkDelayOverallInFieldCount")]
        public int CalFBCBulkDelayOverallInFieldCount { get; set; }

        /// <summary>
        /// VolumeControlPosition is the only member read from the Memory1 group, and it is taken
        /// from that group's VolumeDefaultIndex.
        /// </summary>
        [ParameterAssociation("Memory1", "VolumeDefaultIndex")]
        public int VolumeControlPosition { get; set; }

        /// <summary>
        /// This property has no ParameterAssociation, so it is not bound to any device parameter
        /// and always returns 24.
        /// </summary>
        public int NumberOfMECOChannels => 24;

        [ParameterAssociation("MemoryGlobal", "ProductionGainAdjust")]
        public IList<double> ProductionGainAdjust { get; set; }

        [ParameterAssociation("MemoryGlobal", "FogShaping")]
        public IList<double> FOGShaping { get; set; }

        /// <summary>
        /// Unlike the Tesla classes, this set binds GTK1 but has no AECMusicGTK1 member.
        /// </summary>
        [ParameterAssociation("LiveControl", "SlowCompressorGainAtThresholdKneePoint1")]
        public IList<double> GTK1 { get; set; }
    }
}
