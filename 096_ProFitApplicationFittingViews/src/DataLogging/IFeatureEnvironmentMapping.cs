/*
 * Maps a feature onto data-logging environments for a fitting instrument. It answers whether the
 * feature is supported for a preset index, its name, which environment type to use, and its
 * current setting as text.
 */
using PRINOZO.Fitting.Services.DataLog;
using ProFit.Application.FittingLogicCore;

namespace ProFit.Application.FittingViews.DataLogging
{
	public interface IFeatureEnvironmentMapping
	{
		bool IsSupported(IFittingInstrument fittingInstrument, int currentPresetIndex);
		string GetName(IFittingInstrument fittingInstrument);
		DataLoggingEnvironmentType GetEnvironmentTypeToUse(IFittingInstrument fittingInstrument);
		string GetCurrentSetting(IFittingInstrument fittingInstrument, int currentPresetIndex);
	}
}
