using System;
using PRINOZO.Fitting.HearingAid;
using PRINOZO.TeldeLia.Definition.ProductStructures;

namespace PRINOZO.App.HearingAid
{
    /// <summary>
    /// A hearing aid controller together with the marketed product it is fitted as.
    /// </summary>
    public interface IMarketedHearingAidController : IDisposable
    {
        /// <summary>
        /// The wrapped hearing aid controller.
        /// </summary>
        IHearingAidController HearingAidController { get; }

        /// <summary>
        /// The key of the marketed product and its loaded manufacturer data.
        /// </summary>
        IMarketedHearingAidConfigurationKey MarketedHearingAidConfigurationKey { get; }
    }
}
