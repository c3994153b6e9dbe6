/*
 * Adds wired-only members: cable fault detection as a nullable flag, battery status polling and
 * summary, and cancellation of pending actions.
 */
namespace ProFit.Framework.Communications.Connection;

public interface IProFitWiredDeviceConnection : IProFitDeviceConnection
{
    event EventHandler ConnectionChanged;

    bool? IsBadCableDetected { get; }

    void EnableBatteryStatusPolling(bool enable = true);

    string GetBatterySummary();

    void CancelPendingActions();

    System.Threading.CancellationToken CancellationToken { get; }
}
