namespace ProFit.Framework.Communications
{
    using PRINOZO.App.HearingAid;
    using PRINOZO.VirtualFitting.HearingAid;
    using ProFit.Framework.Communications.Interfaces;

    /// <summary>
    /// A snapshot of the live-fitting objects for one connected aid.
    /// </summary>
    public interface ILiveFittingInfo
    {
        /// <summary>
        /// MarketedHearingAidController and VirtualHearingAid are the objects used for live fitting
        /// of this aid.
        /// </summary>
        IMarketedHearingAidController MarketedHearingAidController { get; }
        IVirtualHearingAid VirtualHearingAid { get; }
        /// <summary>
        /// LiveDeviceIdentity identifies the device connected now, which may not be the device that
        /// was expected.
        /// </summary>
        ILiveDeviceIdentity LiveDeviceIdentity { get; }
        string UniqueDeviceId { get; }

        /// <summary>
        /// Sets the value indicating whether or not the HA connected is not the paired desired HA.
        /// This is becasue we aren't making HA info requests in monaural sessions. If we did paired
        /// HA access in monaural sessions it would put signaling on both sides of the pair.
        /// </summary>
        bool WrongDeviceConnected { get; set; }
    }
}
