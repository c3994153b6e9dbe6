/*
 * Binaural position view model for fine tuning that passes the left and right side view models to
 * its base and carries extra view context: an up/down binaural view model, a frequency range, an
 * adjustment prefix and an automation index. Dispose releases the up/down context before running
 * the base disposal.
 */
using ProFit.Controls.General.WPF;
using ProFit.Framework.Components;
using ProFit.Application.FittingViews.FrequencyRangeSelection;

namespace ProFit.Application.FittingViews.AdjustmentBinding
{
	public class FineTuningBinauralPositionAdjustmentViewModel : BinauralPositionMemoryAdjustmentViewModel
	{
		public FineTuningBinauralPositionAdjustmentViewModel(
			IPositionAdjustmentViewModel leftVM,
			IPositionAdjustmentViewModel rightVM,
			UpDownBinauralAdjustmentViewModel upDownBinauralAdjustmentViewModel, 
			FrequencyRange frequencyRangeSelectableBase,
			string adjustmentPrefix, 
			int automationIndex)
			: base(leftVM, rightVM)
		{
			UpDownBinauralAdjustmentContext = upDownBinauralAdjustmentViewModel;
			FrequencyRangeSelectableBase = frequencyRangeSelectableBase;
			AdjustmentPrefix = adjustmentPrefix;
			AutomationIndex = automationIndex;
		}

		public override void Dispose()
		{
			// Released before base disposal, so the up/down context is gone before the side view
			// models the base holds.
			AdjustmentBindingUtilities.AttemptDispose(UpDownBinauralAdjustmentContext);
			base.Dispose();
		}

		public UpDownBinauralAdjustmentViewModel UpDownBinauralAdjustmentContext { get; private set; }

		public FrequencyRange FrequencyRangeSelectableBase { get; private set; }

		public string AdjustmentPrefix { get; private set; }

		public int AutomationIndex { get; private set; }
	}
}
