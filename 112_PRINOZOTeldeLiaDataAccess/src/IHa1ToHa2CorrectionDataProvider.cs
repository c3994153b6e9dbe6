using PRINOZO.Common.ComponentFramework.Data;

namespace PRINOZO.TeldeLia.DataAccess
{
    /// <summary>
    /// The HA-1 to HA-2 coupler correction of a hearing aid configuration.
    /// </summary>
    public interface IHa1ToHa2CorrectionDataProvider
    {
        Spectrum GetHa1ToHa2CorrectionSpectrum(int hearingAidConfigurationId);
    }
}
