/*
 * A change-notifying source that yields either a spectrum or a single level for a spectrum
 * definition and preset index, with the preset defaulting to 0.
 */
using PRINOZO.Common.ComponentFramework.Data;

namespace PRINOZO.Common.EAModel
{
    public interface IFinerFrequencyResponseShaping : IModelChangeNotifier
    {
        Spectrum ProcessTowardsEar(SpectrumDefinition spectrumDefinition, int presetIndex = 0);

        double GetLevelForDefinition(SpectrumDefinition spectrumDefinition, int presetIndex = 0);
    }
}
