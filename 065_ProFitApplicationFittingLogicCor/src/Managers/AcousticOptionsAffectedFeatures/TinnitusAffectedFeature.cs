/*
 * Flags instruments whose tinnitus presets use a custom stimulus mode. As a Recommendation-type
 * feature, its clear step does nothing.
 */
using PRINOZO.VirtualFitting.Features.Tinnitus;
using ProFit.Framework.Components;
using ProFitStringEnums;

namespace ProFit.Application.FittingLogicCore.Managers.AcousticOptionsAffectedFeatures;

public class TinnitusAffectedFeature : AffectedFeatureBase
{
    public TinnitusAffectedFeature(IReadOnlyPair<IFittingInstrument> instruments)
        : base(instruments)
    {
    }

    public override string FeatureDisplayName => UITranslator.GetString(ProFitStringKeys.FittingFeatureName_Tinnitus);

    public override AffectedFeatureType AffectedFeatureType => AffectedFeatureType.Recommendation;

    /// <summary>
    /// Nothing is cleared here. The feature only marks the instrument as affected.
    /// </summary>
    public override Task ClearFeatureForSidesAsync(FittingSide sidesToClear) => Task.CompletedTask;
    
    public override bool NeedToClearFeatureData(IFittingInstrument fittingInstrument)
    {
        if (fittingInstrument.Source == FittingInstrumentSource.ChosenFromSimulation)
        {
            return false;
        }
        
        // The virtual hearing aid may lack a tinnitus component, and in that case nothing is
        // affected.
        ITinnitusFeature? tinnitusFeature = fittingInstrument.VirtualHearingAid.GetComponent<ITinnitusFeature>();

        if (tinnitusFeature is null)
        {
            return false;
        }

        // One preset whose stimulus mode position is Custom is enough to return true.
        return tinnitusFeature.FeaturePresets.Any(x => x.TinnitusStimulusMode.Position == TinnitusStimulusMode.Custom);
    }
}
