using PRINOZO.FCP.Programmers;
using PRINOZO.FCP.Programmers.Connection;
using PRINOZO.FCP.Programmers.Connection.SecurityManager;

namespace ProFit.Framework.Communications.Interfaces;

/// <summary>
/// Parsed BLE advertisement, carrying state flags reported by the aid's firmware.
/// </summary>
public interface IAdvertisementData: IHasDeviceAddress, IHasBleDeviceIdentity
{
    /// <summary>
    /// Advertisement format version.
    /// </summary>
    byte Version { get; }

    /// <summary>
    /// Device has indicated that User is trying to locate device.
    /// </summary>
    bool IsUserLocatingAid { get; }

    /// <summary>
    /// Firmware has indicated that an update to firmware is pending user confirmation.
    /// <para /> In this state, the aid is powered down until the user presses the jazzyball button for 3+ seconds.
    /// </summary>
    bool IsFirmwareUpdateConfirmationPending { get; }

    /// <summary>
    /// Firmware has indicated the device is still initializing receiver support.
    /// </summary>
    bool IsFirmwareStillInitializingReceiverDataPolling { get; }

    /// <summary>
    /// If the Aid reports new discovery or connection details after a wireless connection has been dropped.
    /// <para /> Server will reboot and require programmers to discover the Aid again.
    /// </summary>
    bool RestartDeviceForProgrammerToAttemptConnection { get; }

    /// <summary>
    /// Aid has gone to sleep to conserve battery power
    /// </summary>
    bool DeviceStoppedAdvertising { get; }

    #region Discovered Receiver Data

    IDiscoveredReceiverData DiscoveredReceiverData { get; }

    #endregion

    /// <summary>
    /// Bondable-window state as seen across advertisements.
    /// </summary>
    bool IsBondable { get; }

    bool IsBondableWindowExpiring { get; }

    bool ObservedAidLeavingItsBondableWindow { get; }

    /// <summary>
    /// Count and last time of extensions to the bondable window.
    /// </summary>
    int BondableWindowExtendedCount { get; }

    DateTimeOffset LastBondableWindowExtensionTimestamp { get; }

    /// <summary>
    /// Compares the content of two advertisements rather than their references.
    /// </summary>
    bool AreAdvertisementsEquivalent(IAdvertisementData other);

    IBleProgrammableDevice AdvertisingDevice { get; }

    /// <summary>
    /// When the most recent advertisement was seen; useful for staleness checks.
    /// </summary>
    DateTimeOffset LastAdvertisementReceivedTimestamp { get; }
}
