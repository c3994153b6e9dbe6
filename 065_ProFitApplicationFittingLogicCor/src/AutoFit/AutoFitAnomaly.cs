using PRINOZO.VirtualFitting.Features.MeasuredRealEarData;
using ProFit.Application.FittingLogicCore.Managers;
using ProFit.Application.FittingLogicCore.SessionNotes;

namespace ProFit.Application.FittingLogicCore.AutoFit;

/// <summary>
/// Provide an easy mechanism to track the AutoFit flags in the UI layer.
/// </summary>
public static class AutoFitAnomaly
{
    /// <summary>
    /// Gets anomaly flags with the given LEAK/WEAR/UNRELIABLE flags.
    /// </summary>
    public static AutoFitAnomalyFlags ParseFlags(PRINOZO.VirtualFitting.Features.MeasuredRealEarData.AutoFitResult dormerex2Result) =>
        ParseFlags(dormerex2Result.UnreliableMeasurementFlagged, dormerex2Result.WearDetectionFlagged, dormerex2Result.LeakDetectionFlagged);

    /// <param name="unreliableMeasurementFlagged"><c>true</c> if UnreliableMeasurement was flagged.</param>
    /// <param name="wearDetectionFlagged"><c>true</c> if WearDetection was flagged.</param>
    /// <param name="leakDetectionFlagged"><c>true</c> if LeakDetection was flagged.</param>
    public static AutoFitAnomalyFlags ParseFlags(bool unreliableMeasurementFlagged, bool wearDetectionFlagged, bool leakDetectionFlagged)
    {
        // Each detected condition sets its own bit, so several can be reported at once; with all
        // three inputs false the result stays None.
        var flags = AutoFitAnomalyFlags.None;
        // Order of the checks does not matter because the flags are OR-combined into one value.
        if (leakDetectionFlagged)
            flags |= AutoFitAnomalyFlags.LeakDetection;
        if (wearDetectionFlagged)
            flags |= AutoFitAnomalyFlags.WearDetection;
        if (unreliableMeasurementFlagged)
            flags |= AutoFitAnomalyFlags.UnreliableMeasurement;
        return flags;
    }
}
