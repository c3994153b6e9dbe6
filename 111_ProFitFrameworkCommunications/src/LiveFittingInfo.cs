/*
 * Holds what is needed to restart a live fitting: virtual aid, device identity and unique id,
 * fixed at construction. Only the marketed hearing aid controller can be replaced afterwards, and
 * WrongDeviceConnected can be set by any caller in the assembly.
 */
using PRINOZO.App.HearingAid;
using PRINOZO.FCP.Protocols;
using PRINOZO.VirtualFitting.HearingAid;
using ProFit.Framework.Communications.Interfaces;

namespace ProFit.Framework.Communications;

internal class LiveFittingInfo : ILiveFittingInfo
{
    public IMarketedHearingAidController MarketedHearingAidController { get; private set; }

    public IVirtualHearingAid VirtualHearingAid { get; }

    public ILiveDeviceIdentity LiveDeviceIdentity { get; private set; }

    public string UniqueDeviceId { get; }

    public bool WrongDeviceConnected { get; set; }

    internal LiveFittingInfo(IMarketedHearingAidController mhac, IVirtualHearingAid vha,
        ILiveDeviceIdentity liveDeviceIdentity, string devId)
    {
        MarketedHearingAidController = mhac;
        VirtualHearingAid = vha;
        LiveDeviceIdentity = liveDeviceIdentity;
        UniqueDeviceId = devId;
    }

    /// <summary>
    /// The controller is replaced in place, so code holding this instance sees the new one.
    /// </summary>
    internal void UpdateNewMarketedHearingAidController(IMarketedHearingAidController mhac)
    {
        MarketedHearingAidController = mhac;
    }
}
