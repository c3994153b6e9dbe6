/*
 * Keeps the adaptive-tuning settings of the left and right hearing aids consistent with each
 * other. ResolveAutomatically hands two rule-and-getter pairs to the shared
 * BinauralConflictManager, and each getter reads one adjustment from an aid's adaptive-tuning
 * feature. For the tuning mode, a mismatch that involves Dynamic moves both sides to Dynamic. For
 * the always-on flag, a mismatch turns both sides on, while an aid that has no such adjustment
 * forces the other side off and disabled.
 */
using PRINOZO.Common.ComponentFramework;
using PRINOZO.Common.ComponentFramework.Data;
using PRINOZO.VirtualFitting.Features.Framework.Adjustments;
using PRINOZO.VirtualFitting.Features.Meco;
using PRINOZO.VirtualFitting.HearingAid;

namespace PRINOZO.Fitting.Binaural.HearingAid.BinauralConflictResolution;

public class AdaptiveTuningBinauralConflictResolver : IBinauralAutomaticConflictResolver,
    IBinauralConflictResolverSupport
{
    private readonly BinauralConflictManager _manager;

    public AdaptiveTuningBinauralConflictResolver(BinauralConflictManager manager)
    {
        _manager = manager;
    }

    public void ResolveAutomatically(Side? sideToCopyIntoFirstFitDevice)
    {
        _manager.AutoResolveVhaAdjustmentPositionsBySpecialRule(ResolveAdaptiveTuningModeConflicts,
            GetAdaptiveTuningModeAdjustment, null);

        _manager.AutoResolveVhaAdjustmentPositionsBySpecialRuleMixedTier(ResolveAlwaysOnAdaptiveTuningConflicts,
            GetAlwaysOnAdaptiveTuningModeAdjustment, null);
    }

    private static void ResolveAdaptiveTuningModeConflicts(IAdjustment<AdaptiveTuningMode>? left,
        IAdjustment<AdaptiveTuningMode>? right, Side? masterSide)
    {
        if (left is null || right is null)
            return;
        if (left.Position == right.Position)
            return;
        // A mismatch between two modes that are both other than Dynamic is left unresolved, and
        // masterSide is never consulted. For example, Dynamic on the left and any other mode on
        // the right ends as Dynamic on both sides.
        if (left.Position != AdaptiveTuningMode.Dynamic && right.Position != AdaptiveTuningMode.Dynamic) return;
        left.Position = AdaptiveTuningMode.Dynamic;
        right.Position = AdaptiveTuningMode.Dynamic;
    }

    private static void ResolveAlwaysOnAdaptiveTuningConflicts(IAdjustment<bool>? left, IAdjustment<bool>? right,
        Side? masterSide)
    {
        // If only one side exposes the flag, that side is forced to false and disabled, so it
        // cannot stay on without a partner. If neither side exposes it, nothing changes.
        if (left is null || right is null)
        {
            if (left is null && right is not null)
            {
                right.SetPositionEvenIfDisabled(false);
                right.Enabled = false;
            }
            else if (left is not null && right is null)
            {
                left.SetPositionEvenIfDisabled(false);
                left.Enabled = false;
            }
            
            return;
        }

        if (left.Position == right.Position)
            return;
        if (!left.Position && !right.Position) return;
        // The positions differ at this point, so exactly one of them is true, and the resolution
        // always favours turning the flag on for both sides.
        left.Position = true;
        right.Position = true;
    }

    public bool IsConflictResolverSupportedBinaurally()
    {
        return _manager.LeftAid.IsComponentSupported<IAdaptiveTuningFeature>() &&
               _manager.RightAid.IsComponentSupported<IAdaptiveTuningFeature>();
    }

    private static IAdjustment<AdaptiveTuningMode>? GetAdaptiveTuningModeAdjustment(IVirtualHearingAid aid)
    {
        return aid.GetComponent<IAdaptiveTuningFeature>()?.AdaptiveTuningMode;
    }

    private static IAdjustment<bool>? GetAlwaysOnAdaptiveTuningModeAdjustment(IVirtualHearingAid aid)
    {
        return aid.GetComponent<IAdaptiveTuningFeature>()?.AlwaysOnAdaptiveTuning;
    }
}
