using PRINOZO.App.HearingAid;
using PRINOZO.FCP.Protocols;
using PRINOZO.VirtualFitting.Features.FittingConfiguration.HearingAid;
using PRINOZO.VirtualFitting.HearingAid;

namespace ProFit.Framework.Communications.Interfaces;

/// <summary>
/// Information required to restart a live fitting.
/// </summary>
public interface ILiveFittingInfo
{
    /// <summary>
    /// Gets the marketed hearing aid controller.
    /// </summary>
    /// <value>
    /// The marketed hearing aid controller.
    /// </value>
    IMarketedHearingAidController MarketedHearingAidController { get; }

    /// <summary>
    /// Gets the virtual hearing aid.
    /// </summary>
    /// <value>
    /// The virtual hearing aid.
    /// </value>
    IVirtualHearingAid VirtualHearingAid { get; }

    /// <summary>
    /// Gets the live device identity.
    /// </summary>
    /// <value>
    /// The live device identity.
    /// </value>
    ILiveDeviceIdentity LiveDeviceIdentity { get; }

    /// <summary>
    /// Gets the unique device identifier.
    /// </summary>
    /// <value>
    /// The unique device identifier.
    /// </value>
    string UniqueDeviceId { get; }

    /// <summary>
    ///  Gets true and false value if wrong device connected.
    /// </summary>
    /// <value>
    /// The wrong device connected.
    /// </value>
    bool WrongDeviceConnected { get; }
}

/// <summary>
/// Contains data necessary to restart communcation with a specific device.
/// </summary>
public interface ILiveDeviceIdentity
{
    /// <summary>
    /// Gets the programmable device.
    /// </summary>
    /// <value>
    /// The programmable device.
    /// </value>
    IProgrammableDevice? ProgrammableDevice { get; }

    /// <summary>
    /// Gets the serial number of the device.
    /// </summary>
    /// <value>
    /// The serial number.
    /// </value>
    string? SerialNumber { get; }

    /// <summary>
    /// Gets the device connection address.
    /// </summary>
    /// <value>
    /// The device connection address.
    /// </value>
    PRINOZO.Common.ComponentFramework.Data.DeviceAddress DeviceConnectionAddress { get; }
}
