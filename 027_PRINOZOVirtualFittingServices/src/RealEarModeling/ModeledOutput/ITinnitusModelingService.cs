using PRINOZO.VirtualFitting.Services.Framework;
using PRINOZO.Common.ComponentFramework.Data;
using PRINOZO.VirtualFitting.ComponentFramework.Data;

namespace PRINOZO.VirtualFitting.Services.RealEarModeling.ModeledOutput
{
    /// <summary>
    /// Modeled levels of the tinnitus stimulus, per preset and band, and the conversion of band levels between the
    /// digital parameter values and acoustic levels.
    /// </summary>
    public interface ITinnitusModelingService : IStatelessVirtualFittingService
    {
        Spectrum GetModeledTinnitusStimulus(int presetIndex, CouplerMode couplerMode);

        double GetStimulusLevel(int presetIndex, int bandIndex, CouplerMode couplerMode);

        int GetDigitalStimulusLevel(double acousticLevel, int bandIndex);

        double GetAcousticStimulusLevel(double digitalLevel, int bandIndex);

        double GetOverallStimulusLevelInDbASpl(int presetIndex);

        bool StimulusMeetsOrExceedsRecommendedLimit(int presetIndex);
    }
}
