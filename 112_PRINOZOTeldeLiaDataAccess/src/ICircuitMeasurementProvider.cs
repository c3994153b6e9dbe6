using System.Collections.Generic;
using PRINOZO.Common.ComponentFramework.Data;

namespace PRINOZO.TeldeLia.DataAccess
{
    /// <summary>
    /// Measured circuit responses of a hearing aid configuration and the nominal gains of its
    /// audio inputs.
    /// </summary>
    public interface ICircuitMeasurementProvider
    {
        Spectrum GetCircuitInputResponse(int hearingAidConfigurationId);

        Spectrum GetCircuitOutputResponse(int hearingAidConfigurationId);

        IDictionary<CircuitAudioInputType, double> GetPreAmpGain(int hearingAidConfigurationId);

        IDictionary<CircuitAudioInputType, double> GetDecimationFilterGain(int hearingAidConfigurationId);
    }
}
