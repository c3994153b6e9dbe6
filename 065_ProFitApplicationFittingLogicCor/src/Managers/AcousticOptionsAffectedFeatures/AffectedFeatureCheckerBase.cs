/*
 * Works out which of the given features hold data that must be cleared for the sides a change
 * touches, asks the user through a prompt each subclass supplies, and then clears that data.
 * CheckFeaturesAndPromptUserIfNecessary must run first, because it rebuilds the pending list that
 * both clearing methods read. ClearEagerFeaturesForSidesAsync clears only eager entries and leaves
 * the rest pending. ClearFeatureDataIfNecessaryAsync clears whatever is still pending.
 */
using ProFit.Framework.Components;

namespace ProFit.Application.FittingLogicCore.Managers.AcousticOptionsAffectedFeatures;

public abstract class AffectedFeatureCheckerBase
{
    private readonly IReadOnlyList<IAffectedFeature> _affectedFeatures;
    private readonly List<ClearableFeature> _featuresToClear = new();

    protected AffectedFeatureCheckerBase(IReadOnlyList<IAffectedFeature> affectedFeatures)
    {
        _affectedFeatures = affectedFeatures;
    }

    public async Task ClearEagerFeaturesForSidesAsync()
    {
        // Cleared entries are gathered here and removed only after the loop, because removing from
        // _featuresToClear while foreach walks it would throw.
        List<ClearableFeature> clearedFeatures = new();
        foreach (ClearableFeature cf in _featuresToClear)
        {
             if (cf.Feature.IsEager)
             {
                 await cf.Feature.ClearFeatureForSidesAsync(cf.Side);
                 clearedFeatures.Add(cf);
             }
        } 
        foreach (ClearableFeature c in clearedFeatures)
        {
            _featuresToClear.Remove(c);
        }
    }

    public bool CheckFeaturesAndPromptUserIfNecessary(FittingSide affectedSides, bool isCancelUndo)
    {
        // Starting from an empty list keeps entries from an earlier check out of this decision.
        _featuresToClear.Clear();

        foreach (IAffectedFeature affectedFeature in _affectedFeatures)
        {
            FittingSide sidesToClear = affectedFeature.GetSidesToClearFeatureData(affectedSides);
            if (sidesToClear != FittingSide.None)
            {
                _featuresToClear.Add(new ClearableFeature(affectedFeature, sidesToClear));
            }
        }

        // If no feature reports a side to clear, the change goes ahead without a prompt.
        if (_featuresToClear.Count == 0)
        {
            return true;
        }

        List<IAffectedFeature> affectedFeaturesToClear = _featuresToClear.Select(x => x.Feature).ToList();
        if (QueryUserForContinueWithFeatureInteraction(affectedFeaturesToClear, isCancelUndo, affectedSides))
        {
            return true;
        }

        // When the user declines, the pending list is emptied so that later clear calls do
        // nothing.
        _featuresToClear.Clear();
        return false;
    }

    public async Task ClearFeatureDataIfNecessaryAsync()
    {
        foreach ((IAffectedFeature feature, FittingSide side) in _featuresToClear)
        {
            await feature.ClearFeatureForSidesAsync(side);
        }

        // Emptying the list afterwards keeps a second call from clearing the same data again.
        _featuresToClear.Clear();
    }


    protected abstract bool QueryUserForContinueWithFeatureInteraction(IReadOnlyList<IAffectedFeature> featuresToShow, bool isCancelUndo, FittingSide clearOnSide);

    private record ClearableFeature(IAffectedFeature Feature, FittingSide Side);
}
