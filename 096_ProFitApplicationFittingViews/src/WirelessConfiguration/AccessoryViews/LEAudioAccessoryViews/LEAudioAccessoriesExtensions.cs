using System.Linq;
using PRINOZO.Fitting.Services.LEAudioDevice;
using ProFit.Application.FittingLogicCore;
using ProFit.Framework.Components;
using ProFitStringEnums;

namespace ProFit.Application.FittingViews.WirelessConfiguration.AccessoryViews.LEAudioAccessoryViews;

/// <summary>
/// LE Audio accessory extension methods used in pairing features.
/// </summary>
public static class LEAudioAccessoriesExtensions
{
    /// <summary>
    /// Gets the CIC's LE Audio remote control isPaired state for the Pair Accessory view.
    /// </summary>
    /// <param name="fi">The current fitting instrument</param>
    /// <param name="isFittingSimulated">Is fitting instrument simulated</param>
    /// <returns>LE Audio device name</returns>
    public static string GetPairedLEAudioRemoteControlName(this IFittingInstrument fi, bool isFittingSimulated)
    {
        // A missing controller at either level, or a hearing aid without the LE Audio service, is
        // treated as nothing paired.
        var HI = fi.MarketedHearingAidController?.HearingAidController?.GetComponent<ILEAudioDeviceService>();

        if (HI is null)
        {
            return string.Empty;
        }

        // A simulated fitting has no real bonds to query, so it always reports the remote as
        // paired; otherwise any bonded device of the remote-control category is enough, and
        // duplicates make no difference.
        return isFittingSimulated || HI.BondedDevices.Any(d => d.DeviceCategory == BondedDeviceCategory.RemoteControl)
                   ? UITranslator.GetString(ProFitStringKeys.CicPaired_AssistiveDeviceRemote)
                   : string.Empty;
    }

    /// <summary>
    /// Gets the CIC's LE Audio remote microphone isPaired state for the Pair Accessory view.
    /// </summary>
    /// <param name="fi">The current fitting instrument</param>
    /// <param name="isFittingSimulated">Is fitting instrument simulated</param>
    /// <returns>LE Audio device name</returns>
    public static string GetPairedLEAudioRemoteMicName(this IFittingInstrument fi, bool isFittingSimulated)
    {
        // Same null chain as the remote control: no controller or no LE Audio service gives an
        // empty name.
        var HI = fi.MarketedHearingAidController?.HearingAidController?.GetComponent<ILEAudioDeviceService>();

        if (HI is null)
        {
            return string.Empty;
        }

        // Simulated fittings always report the remote microphone as paired; real ones need a
        // bonded device of the remote-microphone category.
        return isFittingSimulated || HI.BondedDevices.Any(d => d.DeviceCategory == BondedDeviceCategory.RemoteMicrophone)
                   ? UITranslator.GetString(ProFitStringKeys.CicPaired_RemoteMicrophone)
                   : string.Empty;
    }

    /// <summary>
    /// Gets the CIC's LE Audio table microphone isPaired state for the Pair Accessory view.
    /// </summary>
    /// <param name="fi">The current fitting instrument</param>
    /// <param name="isFittingSimulated">Is fitting instrument simulated</param>
    /// <returns>LE Audio device name</returns>
    public static string GetPairedLEAudioTableMicName(this IFittingInstrument fi, bool isFittingSimulated)
    {
        var hearingAidContextService = fi.MarketedHearingAidController?.HearingAidController?.GetComponent<ILEAudioDeviceService>();

        if (hearingAidContextService is null)
        {
            return string.Empty;
        }

        // The table microphone is matched on the microphone-pod bonded category, and simulation
        // again forces the paired text.
        return isFittingSimulated ||
               hearingAidContextService.BondedDevices.Any(d => d.DeviceCategory == BondedDeviceCategory.MicrophonePod)
                   ? UITranslator.GetString(ProFitStringKeys.CicPaired_TableCapsule)
                   : string.Empty;
    }

    /// <summary>
    /// Gets the CIC's LE Audio TV Streamer isPaired state for the Pair Accessory view.
    /// </summary>
    /// <param name="fi">The current fitting instrument</param>
    /// <param name="isFittingSimulated">Is fitting instrument simulated</param>
    /// <returns>LE Audio device name</returns>
    public static string GetPairedLEAudioTvStreamerName(this IFittingInstrument fi, bool isFittingSimulated)
    {
        var HI = fi.MarketedHearingAidController?.HearingAidController?.GetComponent<ILEAudioDeviceService>();

        if (HI is null)
        {
            return string.Empty;
        }

        // The TV streamer is found among broadcast devices by identifier, not among bonded devices
        // by category, because it is a broadcast source and not a bonded device.
        return isFittingSimulated
                   || HI.BroadcastDevices.Any(
                       d => d.DeviceIdentifier == BroadcastDeviceIdentifier.ZenrovioTVStreamer)
                   ? UITranslator.GetString(ProFitStringKeys.CicPaired_TvStreamer)
                   : string.Empty;
    }
}
