using PRINOZO.Common.ComponentFramework.Data;
using PRINOZO.TeldeLia.Definition.ProductStructures;
using PRINOZO.VirtualFitting.HearingAid;

namespace PRINOZO.VirtualFitting.Services.FullOnGain
{
    /// <summary>
    /// Provides an interface to the customer modeling service feedback model parameters
    /// </summary>
    public interface IFullOnGainParameterService
    {
        /// <summary>
        /// Loads the customer modeling service feedback model parameters based on the device
        /// </summary>
        /// <param name="virtualHearingAid">The virtual hearing aid instance</param>
        /// <param name="hearingAidConfiguration">The virtual hearing aid configuration</param>
        /// <returns>The modeled parameter values</returns>
        ModeledInstrumentValues LoadFullOnGainParameters(IVirtualHearingAid virtualHearingAid, IHearingAidConfiguration hearingAidConfiguration);
    }
}
