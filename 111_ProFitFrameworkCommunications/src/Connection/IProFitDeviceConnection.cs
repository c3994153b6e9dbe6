/*
 * Extends the base device connection with drop and restore events, signal strength, firmware
 * versions, an exception log, the wrapped inner connection and a replaceable protocol.
 */
using PRINOZO.Common.Definition.FirmwareStructures;
using PRINOZO.FCP.Programmers;
using PRINOZO.FCP.Protocols;
using PRINOZO.FCP.Protocols.Piccolo;

namespace ProFit.Framework.Communications.Connection;

public interface IProFitDeviceConnection : IDeviceConnection
{
    event EventHandler ConnectionDropped;
    event EventHandler ConnectionRestored;
    event EventHandler<double> SignalStrengthChanged;

    Task<bool> IsVerifiedConnectedAsync();

    bool IsClosed { get; }

    double SignalStrength { get; }

    int ApplicationId { get; }

    FirmwareVersion FirmwareVersion { get; }

    FirmwareConfigurationVersion FirmwareConfigurationVersion { get; }

    IHearingAidExceptionLog HearingAidExceptionLog { get; }

    IProtocol Protocol { get; }

    IDeviceConnection InnerConnection { get; }

    /// <summary>
    /// Replaces the protocol with an instance the caller supplies, whereas ReCreateProtocolAsync
    /// takes no argument.
    /// </summary>
    void UpdateProtocol(IProtocol protocol);

    Task ReCreateProtocolAsync();
}
