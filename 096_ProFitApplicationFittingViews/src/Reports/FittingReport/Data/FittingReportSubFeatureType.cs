/*
 * Lists the sub-features a fitting report can show, from memory, comfort class and directionality
 * through frequency lowering, SurfLink, DynamicFm and RollOff.
 */
using System;

namespace ProFit.Application.FittingViews.Reports.FittingReport.Data
{
    public enum FittingReportSubFeatureType
    {
        Memory,
        ComfortClass,
        DirectionalityMode,
        SpatialAwareness,
        Feedback,
        CrosMode,
        FrequencyLoweringGain,
        FrequencyLoweringStrength,
        TinnitusStimulus,
        SurfLink,
        RemoteMic,
        DynamicFm,
        RollOff
    }
}
