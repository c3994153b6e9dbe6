/*
 * Factory for one of the two tinnitus volume-control adjustments, with binaural enabling set to
 * OR. It holds the left/right tinnitus features and a flag saying whether this adjustment is the
 * attenuation limit or the reserve output. Both are handed to every mediator it creates, so the
 * mediator can describe a change against the other, untouched value. View models come from
 * TinnitusVolumeOptionAdjustmentViewModel, using the side, adjustment, tooltip source and sorter
 * from the base factory.
 */
using System;
using PRINOZO.VirtualFitting.Features.Tinnitus;
using ProFit.Application.FittingLogicCore;
using ProFit.Application.FittingLogicCore.EventTransactions;
using ProFit.Application.FittingViews.AdjustmentBinding;
using ProFit.Controls.General.WPF;
using ProFit.Framework.Components;

namespace ProFit.Application.FittingViews.UserControls.TinnitusSection
{
  public class TinnitusVolumeControlAdjustmentViewModelFactory : OptionAdjustmentViewModelFactory<int>
  {
    public TinnitusVolumeControlAdjustmentViewModelFactory(IReadOnlyPair<ITinnitusFeature> tinnitusFeatures, bool isAttenuationLimit)
     : base(BinauralEnablingMode.OR)
    {
      _tinnitusFeatures = tinnitusFeatures;
      _isAttenuationLimit = isAttenuationLimit;
    }

    public override OptionAdjustmentViewModel<int>
      CreateOptionAdjustmentViewModel(IFittingInstrument fi,
      OptionAdjustmentMediator<int> mediator,
      AdjustmentInfo<int> adjustmentInfo)
    {
      return new TinnitusVolumeOptionAdjustmentViewModel(mediator,
                                                         fi.Side.ToFittingSide(),
                                                         adjustmentInfo.Adjustment,
                                                         ChoiceToolTipSource,
                                                         Sorter);
    }

    public override OptionAdjustmentMediator<int>
      CreateOptionAdjustmentMediator(Func<bool> applyChangesBinaurally,
                                     Pair<AdjustmentInfo<int>> mediatedAdjustmentInfos,
                                     IEventTransactionManager eventTransactionManager)
    {
      // CancelPositionChangeFunc from the base factory is passed on, so the mediator can veto a
      // position change.
      return new TinnitusVolumeControlOptionAdjustmentMediator(applyChangesBinaurally,
                                                               mediatedAdjustmentInfos,
                                                               eventTransactionManager,
                                                               _tinnitusFeatures,
                                                               _isAttenuationLimit,
                                                               CancelPositionChangeFunc);
    }

    private readonly IReadOnlyPair<ITinnitusFeature> _tinnitusFeatures;
    private readonly bool _isAttenuationLimit;
  }
}
