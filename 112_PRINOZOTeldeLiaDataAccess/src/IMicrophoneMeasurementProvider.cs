using PRINOZO.Common.ComponentFramework.Data;

namespace PRINOZO.TeldeLia.DataAccess
{
    /// <summary>
    /// The measured microphone sensitivity of a hearing aid configuration.
    /// </summary>
    public interface IMicrophoneMeasurementProvider
    {
        Spectrum GetMicrophoneSensitivity(int hearingAidConfigurationId);
    }
}
