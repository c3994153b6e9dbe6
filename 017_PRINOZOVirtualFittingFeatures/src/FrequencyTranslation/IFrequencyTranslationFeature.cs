/*
 * Adds to the preset feature a settable flag that forces frequency translation off during best
 * fit.
 */
using PRINOZO.VirtualFitting.Features.Framework;

namespace PRINOZO.VirtualFitting.Features.FrequencyTranslation
{
	public interface IFrequencyTranslationFeature : IHasFeaturePresets<IFrequencyTranslationFeaturePreset>, IFeature
	{
		bool ForceFrequencyTranslationOffDuringBestFit { get; set; }
	}
}
