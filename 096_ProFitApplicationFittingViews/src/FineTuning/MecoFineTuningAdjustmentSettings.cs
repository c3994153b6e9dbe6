/*
 * Supplies fine-tuning adjustment settings whose Meco controls follow the instrument's current
 * preset.
 */
using PRINOZO.Common.EAModel;
using PRINOZO.VirtualFitting.Features.Meco;
using ProFit.Application.FittingLogicCore;

namespace ProFit.Application.FittingViews.FineTuning;

internal class MecoFineTuningAdjustmentSettings : FineTuningAdjustmentSettings
{
	public MecoFineTuningAdjustmentSettings(IFittingViewModelContext context)
		: base(context)
	{
	}

	protected override IMecoControls GetMecoControls(IFittingInstrument fi)
	{
		// The preset index is turned into a model input source, so the controls match the active
		// preset.
		return fi.GetMecoControls(fi.CurrentPresetIndex.ToMecoModelInputSource());
	}
}
