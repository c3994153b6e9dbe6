/*
 * Builds the tinnitus stimulus mode view model for one fitting instrument. It passes on the
 * mediator, the instrument's side, the adjustment, and the inherited tooltip source and sorter. It
 * also decides whether a preset environment adjustment is attached and whether the Custom stimulus
 * mode can be chosen.
 */
using PRINOZO.Fitting.Binaural.HearingAid;
using PRINOZO.VirtualFitting.Features.Tinnitus;

using ProFit.Application.FittingLogicCore;
using ProFit.Application.FittingViews.AdjustmentBinding;
using ProFit.Framework.Components;
using ProFit.Framework.Utils;

namespace ProFit.Application.FittingViews.Tinnitus.StimulusSection
{
	public class TinnitusStimulusModeOptionAdjustmentViewModelFactory
		: OptionAdjustmentViewModelFactory<TinnitusStimulusMode>
	{
		public TinnitusStimulusModeOptionAdjustmentViewModelFactory()
			: base(BinauralEnablingMode.OR)
		{ }

		public override OptionAdjustmentViewModel<TinnitusStimulusMode> CreateOptionAdjustmentViewModel(
			IFittingInstrument fi,
			OptionAdjustmentMediator<TinnitusStimulusMode> mediator,
			AdjustmentInfo<TinnitusStimulusMode> adjustmentInfo)
		{
			// Looked up only when the adjustment tracks presets; otherwise null, which is also the
			// view model's own default.
			var presetEnvironmentAdjustment = adjustmentInfo.TracksPresetEnabled
				? PresetUtils.GetEnvironmentsAdjustment(fi.VirtualHearingAid, adjustmentInfo.PresetIndex)
				: null;

			var tinnitusFeature = fi.VirtualHearingAid?.GetComponent<ITinnitusFeature>();

			// The instrument's IsCustomStimulusAllowed becomes the flag that enables or disables
			// the Custom choice.
			return new TinnitusStimulusModeOptionAdjustmentViewModel(
				mediator,
				fi.Side.ToFittingSide(),
				adjustmentInfo.Adjustment,
				ChoiceToolTipSource,
				Sorter,
				presetEnvironmentAdjustment,
				fi.TinnitusManager.IsCustomStimulusAllowed);
		}
	}
}
