/*
 * Handles plain preset-environment selection: a selection goes straight to LowestLevelSetSelected.
 * Whether a change applies to both ears depends on whether both ears offer the chosen environment.
 */
using System;
using System.Linq;
using PRINOZO.Common.ComponentFramework.Data;
using PRINOZO.VirtualFitting.ComponentFramework.Data;
using ProFit.Application.FittingLogicCore;
using ProFit.Application.FittingLogicCore.FittingAdjustments;
using ProFit.Framework.Components;

namespace ProFit.Application.FittingViews.AdjustmentBinding;

public class PresetEnvironmentOptionAdjustmentMediator : PresetEnvironmentOptionAdjustmentMediatorBase
{
    public PresetEnvironmentOptionAdjustmentMediator(
        Func<bool> applyChangesBinaurally,
        IReadOnlyPair<IFittingInstrument> fittingInstruments,
        Pair<AdjustmentInfo<EnvironmentName>> mediatedAdjustmentInfos,
        Pair<int?> parentMemoryIndexes,
        IEventTransactionManager eventTransactionManager,
        IServiceProvider serviceProvider,
        CancelPositionChangeFunc<EnvironmentName> cancelPositionChangeFunc = null)
        : base(applyChangesBinaurally, fittingInstruments, mediatedAdjustmentInfos, parentMemoryIndexes, eventTransactionManager, serviceProvider, cancelPositionChangeFunc)
    {
    }

    protected override void SetSelectedEnvironment(FittingSide initiatedSide, EnvironmentName position)
    {
        LowestLevelSetSelected(initiatedSide, position);
    }

    protected override bool EnvironmentDependentApplyChangesBinaurally(FittingSide side, EnvironmentName position)
    {
        // A change goes binaural only if every adjustment view model lists a choice equal to
        // position; an environment offered by just one ear stays one-sided.
        if (AdjustmentViewModels.SupportedSide == FittingSide.Binaural)
        {
            return AdjustmentViewModels.All(adj => adj.AvailableChoices.Any(c => Equals(c.Position, position)));
        }

        // With a single supported side, the change is binaural only when the requested side
        // already is Binaural.
        return (side == FittingSide.Binaural);
    }
}
