using PRINOZO.Common.ComponentFramework.Data;

namespace PRINOZO.TeldeLia.DataAccess
{
    /// <summary>
    /// Measured responses of the receiver of a hearing aid configuration, and of the aid's
    /// output through it.
    /// </summary>
    public interface IReceiverMeasurementProvider
    {
        Spectrum GetReceiverSensitivity(int hearingAidConfigurationId);

        Spectrum GetSystemSaturation(int hearingAidConfigurationId);

        Spectrum GetSystemSaturationOclPlus(int hearingAidConfigurationId);

        Spectrum GetHearClear2(int hearingAidConfigurationId);
    }
}
