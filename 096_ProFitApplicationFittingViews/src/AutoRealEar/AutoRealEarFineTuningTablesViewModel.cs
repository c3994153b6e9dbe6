/*
 * A MEF-exported fine-tuning tables view model, created fresh for each import, for the auto
 * real-ear flow. It passes null and no streaming to the base and creates the auto real-ear
 * dual-compression view model as its child. It returns no quick-fit or sliders navigation commands
 * and reports the non-music memory type.
 */
using System.ComponentModel.Composition;
using ProFit.Application.FittingLogicCore;
using ProFit.Application.FittingViews.FineTuning.TablesView;
using ProFit.Controls.General.WPF;
using ProFit.Framework.Utils;
using PRINOZO.Common.EAModel;
using Zenrovio.Shared.Framework.MVVM;

namespace ProFit.Application.FittingViews.AutoRealEar
{
	[Export]
	[PartCreationPolicy(CreationPolicy.NonShared)]
	public class AutoRealEarFineTuningTablesViewModel : FineTuningTablesViewModel
	{
		public override bool IsDedicatedMusic => false;

		[ImportingConstructor]
		public AutoRealEarFineTuningTablesViewModel(IFittingViewModelContext context)
			: base(context, null, isStreaming: false)
		{
		}

		protected override DualCompressionFittingViewModel CreateDualCompressionFittingViewModel(UpDownBinauralAdjustmentViewModel upDownBinauralAdjustmentViewModel, FineTuningSelectionManager fineTuningSelectionManager)
		{
			return new AutoRealEarDualCompressionFittingViewModel(this, upDownBinauralAdjustmentViewModel, fineTuningSelectionManager);
		}

		protected override DelegateCommand CreateNavigateToQuickFitCommand()
		{
			return null;
		}

		protected override DelegateCommand CreateNavigateToSlidersCommand()
		{
			return null;
		}

		protected override MecoModelInputSource GetMecoControlsSource()
		{
			// Uses the same star-normal preset source as the child dual-compression view model, so
			// the tables and the curves read the same preset.
			return PresetUtils.GetStarNormalPresetIndex(GetACurrentFittingInstrument().VirtualHearingAid).ToMecoModelInputSource();
		}

		protected override FineTuningMemoryType GetMemoryType()
		{
			return FineTuningMemoryType.NonMusic;
		}
	}
}
