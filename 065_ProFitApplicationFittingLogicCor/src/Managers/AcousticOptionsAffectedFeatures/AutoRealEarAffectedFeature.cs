/*
 * Reports whether a measured real-ear result is active on an instrument, and clears that
 * measurement on the requested sides.
 */
using PRINOZO.Common.ComponentFramework.Data;
using ProFit.Framework.Components;
using ProFitStringEnums;

namespace ProFit.Application.FittingLogicCore.Managers.AcousticOptionsAffectedFeatures;

public class AutoRealEarAffectedFeature : AffectedFeatureBase
{
    public AutoRealEarAffectedFeature(IReadOnlyPair<IFittingInstrument> instruments)
        : base(instruments)
    {   
    }

    public override string FeatureDisplayName => UITranslator.GetString(ProFitStringKeys.RealEarProbeMicrophoneMeasurementForTitle);
    public override AffectedFeatureType AffectedFeatureType => AffectedFeatureType.Clearance;

    /// <summary>
    /// The instrument's real-ear measurement manager decides this through its
    /// IsMeasuredRealEarActive flag.
    /// </summary>
    public override bool NeedToClearFeatureData(IFittingInstrument fittingInstrument) => 
        fittingInstrument.AutoRealEarMeasurementDataManager.IsMeasuredRealEarActive;

    public override Task ClearFeatureForSidesAsync(FittingSide sidesToClear)
    {
        // For each side DoForApplicableDORMEREX2Sides yields, the instrument is looked up in
        // SupportedInstruments by that side and its measurement is cleared. The returned task is
        // already complete.
        sidesToClear.DoForApplicableDORMEREX2Sides((Side side) => SupportedInstruments[side].AutoRealEarMeasurementDataManager.ClearAutoRealEarMeasurement());
        return Task.CompletedTask;
    }
}
