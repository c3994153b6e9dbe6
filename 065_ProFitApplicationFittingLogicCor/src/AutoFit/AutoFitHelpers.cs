using PRINOZO.VirtualFitting.Features.FeedbackCancellation;
using PRINOZO.VirtualFitting.Features;
using PRINOZO.VirtualFitting.Features.MeasuredRealEarData;
using PRINOZO.VirtualFitting.HearingAid;
using ProFit.Application.FittingLogicCore.LongRunningProcess.FbcInitialization;

namespace ProFit.Application.FittingLogicCore.AutoFit;

/// <summary>
/// Static checks on whether a connected instrument can take part in AutoFit.
/// </summary>
public static class AutoFitHelpers
{
    // In certain drastic device changes (Mobius, Ethos), need to check all available options and edit the view accordingly.
    public static bool DoesInstrumentSupportAutoFit(IFittingInstrument instrument)
    {
        // A missing virtual hearing aid or real-ear feature means no support, never an exception.
        if (instrument.VirtualHearingAid is null)
            return false;

        var subFeature = instrument.VirtualHearingAid.GetComponent<IMeasuredRealEarDataFeature>();
        if (subFeature is null)
            return false;

        // Only the AutoFit optimization type counts; other supported types return false.
        return subFeature.SupportedAcousticModelOptimizationType == AcousticModelOptimizationType.AutoFit;
    }
}
