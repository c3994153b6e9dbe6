/*
 * Settable bundle of feedback-cancellation state. It covers completion and attempt flags, filter
 * delay and bulk-delay statistics, per-mode maximum-stable-gain curves, static filters with their
 * normalizations, and beamformer calibration values.
 */
using System.Collections.Generic;

namespace PRINOZO.FCP.FirmwareServices.FeedbackCancellation.Implementation.Parameters;

public interface IPiccoloFeedbackCancellationParameters
{
    string AidType { get; set; }
    bool FBCInitializationComplete { get; set; }
    bool FeedbackCancellerAutoDelayEnable { get; set; }
    bool FBCInitAttempted { get; set; }
    bool FBCInFieldBulkDelayComplete { get; set; }
    double CalFBCFilterDelay { get; set; }
    bool SecondAttempt { get; set; }
    /// <summary>
    /// These curves and filters are IList values, which allow in-place editing as well as
    /// replacement through the setter.
    /// </summary>
    IList<double> FBCMSGOmniOff { get; set; }
    IList<double> FBCMSGOmniOn { get; set; }
    IList<double> FBCMSGDirOff { get; set; }
    IList<double> FBCMSGDirOn { get; set; }
    IList<double> FBCMSGHFDirOff { get; set; }
    IList<double> FBCMSGHFDirOn { get; set; }
    IList<double> CalDirFBCStaticFilter { get; set; }
    IList<double> CalFBCStaticFilter { get; set; }
    IList<double> CalDirFBCInitStaticFilter { get; set; }
    /// <summary>
    /// Each initial static filter is paired with its own normalization integer, declared right
    /// after it.
    /// </summary>
    int CalDirFBCInitStaticFilterNormalization { get; set; }
    IList<double> CalFBCInitStaticFilter { get; set; }
    int CalFBCInitStaticFilterNormalization { get; set; }
    IList<double> CalAdaptBeamRearSteeringVector { get; set; }
    double AdaptBeamBetaInit { get; set; }
    IList<double> CalAdaptBeamFracGainComp { get; set; }
    double CalAdaptBeamGainCompShift { get; set; }
    double TalnoMexStimulusDurationInBlock { get; set; }
    double CalFBCBulkDelayPrevMean { get; set; }
    double CalFBCBulkDelayCurrentMean { get; set; }
    int CalFBCBulkDelayInFieldCount { get; set; }
    int CalFBCBulkDelayOverallInFieldCount { get; set; }
    int VolumeControlPosition { get; set; }
    /// <summary>
    /// This is the only get-only member, so the channel count can't be assigned through this
    /// interface.
    /// </summary>
    int NumberOfMECOChannels { get; }
    IList<double> ProductionGainAdjust { get; set; }
    IList<double> FOGShaping { get; set; }
    IList<double> GTK1 { get; set; }
}
