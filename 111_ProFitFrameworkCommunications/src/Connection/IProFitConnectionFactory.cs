/*
 * Builds ProFit connection wrappers asynchronously, either from a wired device connection or, in
 * two wireless variants, from a programmer connection plus a BLE device connection.
 */
using PRINOZO.FCP.Programmers;
using PRINOZO.FCP.Programmers.Connection;

namespace ProFit.Framework.Communications.Connection;

public interface IProFitConnectionFactory
{
    Task<IProFitDeviceConnection> CreateProFitWiredConnectionAsync(IWiredDeviceConnection deviceConnection);
    Task<IProFitDeviceConnection> CreateMinimalProFitWirelessConnectionAsync(IProgrammerConnection programmerConnection, IBleDeviceConnection bleDeviceConnection);
    /// <summary>
    /// The scatternet flag defaults to false, so callers that omit it do not request that option.
    /// </summary>
    Task<IProFitDeviceConnection> CreateFittingProFitWirelessConnectionAsync(IProgrammerConnection programmerConnection, IBleDeviceConnection bleDeviceConnection, bool useBleE2eScatternetDisableIfSupported = false);
}
