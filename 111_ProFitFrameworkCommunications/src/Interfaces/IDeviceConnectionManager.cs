/*
 * Holds the current ProFit device connection and provides both connection status views, signal
 * strength with its change event, and calls to update, reset or close the connection.
 */
using ProFit.Framework.Communications.Connection;

namespace ProFit.Framework.Communications.Interfaces;

public interface IDeviceConnectionManager : IInstrumentConnectionStatusProvider, IFittingConnectionStatusProvider
{
    event EventHandler DeviceConnectionChanged;
    double SignalStrength { get; }
    event EventHandler<double> SignalStrengthChanged;
    IProFitDeviceConnection DeviceConnection { get; }
    Task UpdateConnectionAsync(IProFitDeviceConnection connection);
    void SetFittingConnectionStatus(FittingConnectionStatus status);
    void ResetDeviceConnectionManager();
    void CloseConnection();
}
