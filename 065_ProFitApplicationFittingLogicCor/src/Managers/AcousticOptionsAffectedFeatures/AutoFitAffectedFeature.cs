/*
 * Reports whether auto-fit results exist on an instrument's side, and clears them through the
 * shared auto-fit manager.
 */
using ProFit.Framework.Components;

namespace ProFit.Application.FittingLogicCore.Managers.AcousticOptionsAffectedFeatures;

public class AutoFitAffectedFeature : AffectedFeatureBase
{
    private readonly AutoFitManager _autoFitManager;

    public AutoFitAffectedFeature(IReadOnlyPair<IFittingInstrument> instruments)
        : base(instruments)
    {
        // The manager is read from the first instrument of the pair and serves both sides.
        _autoFitManager = instruments.First().FittingDataManager.AutoFitManager;
    }

    public override AffectedFeatureType AffectedFeatureType => AffectedFeatureType.Clearance;

    public override string FeatureDisplayName => UITranslator.GetString(ProFitStringEnums.ProFitStringKeys.FittingDataLabel_FOTGAutoFit);

    public override Task ClearFeatureForSidesAsync(FittingSide sidesToClear)
    {
        // Clearing passes the shared result cache together with the requested side mask.
        _autoFitManager.AutoFitImplementation.ClearAutoFit(sidesToClear, _autoFitManager.AutoFitResultCache);
        return Task.CompletedTask;
    }

    /// <summary>
    /// Data counts as present when the cache's auto-fit enabled side includes this instrument's
    /// side.
    /// </summary>
    public override bool NeedToClearFeatureData(IFittingInstrument fittingInstrument) =>
        _autoFitManager.AutoFitResultCache.AutoFitEnabledSide.IsSideIncluded(fittingInstrument.Side);
}
