using System.Collections.Generic;
using PRINOZO.TeldeLia.Definition.ProductStructures;
using PRINOZO.VirtualFitting.ComponentFramework.Data;

namespace PRINOZO.VirtualFitting.DataAccess
{
    /// <summary>
    /// Provides the gain limits per channel that the target match applies for a hearing aid configuration, and the
    /// gain limits of a CROS fitting for an audiogram.
    /// </summary>
    public interface IGainLimitProvider
    {
        bool TryGetGainLimits(IHearingAidConfiguration hearingAidConfiguration, int channelCount, bool isAcousticPlumbingOpen,
            bool includeTubing, bool isFrequencyTranslationTurnedOn, out IReadOnlyDictionary<int, double> gainLimits);

        bool TryGetCrosGainLimits(IHearingAidConfiguration hearingAidConfiguration, AudiogramSpectrum airConductionThresholds,
            bool isAcousticPlumbingOpen, out IReadOnlyDictionary<int, double> crosGainLimits);
    }
}
