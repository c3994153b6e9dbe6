/*
 * Adds the abstract per-aid CopySettingsFrom contract, taking a source aid and a receiver-change
 * flag.
 */
using PRINOZO.VirtualFitting.HearingAid;

namespace PRINOZO.Fitting.Services.SwapFit.Implementation;

public abstract class SwapFitFeatureSubServiceBase : SwapFitSubServiceBase, ISwapFitFeatureSubService
{
    // From ISwapFitFeatureSubService
    public abstract void CopySettingsFrom(IVirtualHearingAid sourceVirtualHearingAid, bool isDuringReceiverChange);
}
