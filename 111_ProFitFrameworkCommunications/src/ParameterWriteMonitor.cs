using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;

using PRINOZO.Common.ComponentFramework.Data;
using Nito.AsyncEx;

namespace ProFit.Framework.Communications;

/// <summary>
/// Create an instance to wait for completion monitoring of a parameter write.
/// </summary>
public class ParameterWriteMonitor : IDisposable
{
    /// <summary>
    /// The table is static, so monitors for the same identifier in the process share one
    /// reset event until it is set; access is synchronized through <see cref="_monitorsLock"/>.
    /// </summary>
    private static readonly Dictionary<ParameterIdentifier, AsyncManualResetEvent> _monitors = new();

    private static readonly Dictionary<AsyncManualResetEvent, int> _monitorCounts = new();

    private static readonly object _monitorsLock = new();

    private readonly AsyncManualResetEvent _resetEvent;

    /// <summary>
    /// Gets the monitored identifier.
    /// </summary>
    public ParameterIdentifier MonitoredIdentifier { get; }

    /// <summary>
    /// Gets the timeout in milliseconds.
    /// </summary>
    public int TimeoutInMilliseconds { get; }

    /// <summary>
    /// Initializes a new instance of the <see cref="ParameterWriteMonitor"/> class.
    /// </summary>
    /// <param name="parameterIdentifier">The parameter identifier to monitor.</param>
    /// <param name="timeoutInMs">The timeout in milliseconds.</param>
    public ParameterWriteMonitor(ParameterIdentifier parameterIdentifier, int timeoutInMs)
    {
        MonitoredIdentifier = parameterIdentifier;
        TimeoutInMilliseconds = timeoutInMs;

        // An existing event is reused only while it is not yet set.
        lock (_monitorsLock)
        {
            if (!_monitors.TryGetValue(parameterIdentifier, out var resetEvent) || resetEvent.IsSet)
            {
                resetEvent = new AsyncManualResetEvent(false);
                _monitors[parameterIdentifier] = resetEvent;
            }

            _resetEvent = resetEvent;
            _monitorCounts[resetEvent] = _monitorCounts.TryGetValue(resetEvent, out var count) ? count + 1 : 1;
        }
    }

    /// <summary>
    /// Sets the completed.
    /// </summary>
    /// <param name="parameterIdentifiers">The parameter identifiers.</param>
    public static void SetCompleted(IEnumerable<ParameterIdentifier> parameterIdentifiers)
    {
        lock (_monitorsLock)
        foreach (var identifier in parameterIdentifiers)
        {
            // Identifiers that no monitor has registered are skipped, so a completion that arrives
            // before the monitor is created is lost.
            if (_monitors.TryGetValue(identifier, out var manualResetEvent))
            {
                manualResetEvent.Set();
            }
        }
    }

    /// <summary>
    /// Waits for completion asynchronous.
    /// </summary>
    /// <returns>Task</returns>
    public async Task<bool> WaitForCompletionAsync()
    {
        using var cancellationTokenSource = new CancellationTokenSource();
        cancellationTokenSource.CancelAfter(TimeoutInMilliseconds);
        try
        {
            // Any exception here is turned into false by the catch below as well.
            await _resetEvent.WaitAsync(cancellationTokenSource.Token).ConfigureAwait(false);
        }
        catch
        {
            // A timeout, a cancellation and any other exception all give the same false result.
            return false;
        }

        return true;
    }

    /// <inheritdoc />
    public void Dispose()
    {
        // Disposing removes the shared entry only when no other monitor still uses its event.
        lock (_monitorsLock)
        {
            if (_monitorCounts.TryGetValue(_resetEvent, out var count) && count > 1)
            {
                _monitorCounts[_resetEvent] = count - 1;
                return;
            }

            _monitorCounts.Remove(_resetEvent);
            if (_monitors.TryGetValue(MonitoredIdentifier, out var current) && ReferenceEquals(current, _resetEvent))
            {
                _monitors.Remove(MonitoredIdentifier);
            }
        }
    }
}
