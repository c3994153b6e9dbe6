using PRINOZO.Common.ComponentFramework.Data;
using PRINOZO.TeldeLia.Definition.ProductStructures;

namespace PRINOZO.TeldeLia.DataAccess
{
    /// <summary>
    /// Measured acoustic plumbing (tubing, earmold) responses of a hearing aid configuration.
    /// </summary>
    public interface IAcousticPlumbingMeasurementProvider
    {
        Spectrum GetAcousticPlumbingSpectrum(int hearingAidConfigurationId, SpectrumType acousticPlumbingSpectrumType);
    }
}
