/*
 * Builds the reserve gain mediator and its view models for each instrument, giving the mediator
 * the volume control features of each side. Binaural enabling uses OR mode, and the factory's
 * cancel function goes to the mediator.
 */
using PRINOZO.VirtualFitting.Features.VolumeControl;
using ProFit.Application.FittingLogicCore;
using ProFit.Application.FittingViews.AdjustmentBinding;
using ProFit.Framework.Components;
using ProFit.Framework.Utils;

namespace ProFit.Application.FittingViews.FineTuning;

public class ReserveGainOptionAdjustmentViewModelFactory : OptionAdjustmentViewModelFactory<int>
{
	private readonly IReadOnlyPair<IVolumeControlFeature> _volumeControlFeatures;

	public ReserveGainOptionAdjustmentViewModelFactory(IReadOnlyPair<IVolumeControlFeature> volumeControlFeatures)
		: base(BinauralEnablingMode.OR)
	{
		_volumeControlFeatures = volumeControlFeatures;
	}

	public override OptionAdjustmentMediator<int> CreateOptionAdjustmentMediator(System.Func<bool> applyChangesBinaurally, Pair<AdjustmentInfo<int>> mediatedAdjustmentInfos, IEventTransactionManager eventTransactionManager)
	{
		return new ReserveGainAdjustmentMediator(applyChangesBinaurally, mediatedAdjustmentInfos, eventTransactionManager, _volumeControlFeatures, CancelPositionChangeFunc);
	}

	public override OptionAdjustmentViewModel<int> CreateOptionAdjustmentViewModel(IFittingInstrument fi, OptionAdjustmentMediator<int> mediator, AdjustmentInfo<int> adjustmentConfg)
	{
		// Each view model is bound to the given mediator and to the instrument's side, and it uses
		// the factory's adjustment name, tooltip source and sorter.
		return new VolumeControlRangeStringIDOptionAdjustmentViewModel(mediator, fi.Side.ToFittingSide(), adjustmentConfg.Adjustment, AdjustmentName, ChoiceToolTipSource, Sorter);
	}
}
