/*
 * Builds step size mediators with OR binaural enabling and gives them the volume control features
 * and the factory's cancel function.
 */
using PRINOZO.VirtualFitting.Features.VolumeControl;
using ProFit.Application.FittingLogicCore;
using ProFit.Application.FittingViews.AdjustmentBinding;
using ProFit.Framework.Components;
using ProFit.Framework.Utils;

namespace ProFit.Application.FittingViews.FineTuning;

public class StepSizeOptionAdjustmentViewModelFactory : OptionAdjustmentViewModelFactory<int>
{
	private readonly IReadOnlyPair<IVolumeControlFeature> _volumeControlFeatures;

	/// <summary>
	/// CreateOptionAdjustmentMediator ignores its applyChangesBinaurally argument and passes this
	/// predicate to the mediator instead.
	/// </summary>
	private readonly System.Func<bool> _applyChangesBinaurallyOverride;

	public StepSizeOptionAdjustmentViewModelFactory(IReadOnlyPair<IVolumeControlFeature> volumeControlFeatures, System.Func<bool> applyChangesBinaurallyOverride)
		: base(BinauralEnablingMode.OR)
	{
		_volumeControlFeatures = volumeControlFeatures;
		_applyChangesBinaurallyOverride = applyChangesBinaurallyOverride;
	}

	public override OptionAdjustmentMediator<int> CreateOptionAdjustmentMediator(System.Func<bool> applyChangesBinaurally, Pair<AdjustmentInfo<int>> mediatedAdjustmentInfos, IEventTransactionManager eventTransactionManager)
	{
		return new StepSizeOptionAdjustmentMediator(_applyChangesBinaurallyOverride, mediatedAdjustmentInfos, eventTransactionManager, _volumeControlFeatures, CancelPositionChangeFunc);
	}
}
