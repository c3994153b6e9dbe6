/*
 * Detected aid with advertisement data and signal strength, plus a settable paired signal strength
 * and an event raised when StoppedAdvertising changes.
 */
using System;
using PRINOZO.App.HearingAid;
using ProFit.Framework.Communications.Interfaces;

namespace ProFit.Application.GlobalViews.Toast.ViewModels
{
    public interface IWirelessDetectedAid : IDetectedAid
    {
        IAdvertisementData AdvertisementData { get; }
        double SignalStrength { get; }
        double SignalStrengthPaired { get; set; }

        event EventHandler<EventArgs> StoppedAdvertisingChanged;
        bool StoppedAdvertising { get; }
    }
}
