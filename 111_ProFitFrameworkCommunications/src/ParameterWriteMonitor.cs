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
    /// The table is static, so every monitor for the same identifier in the process shares one
    /// reset event, and it is not synchronized across threads.
    /// </summary>
    private static readonly Dictionary<ParameterIdentifier, AsyncManualResetEvent> _monitors = new();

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

        // An existing event is reused, so a second monitor for the same identifier waits on the
        // first monitor's event, which may already be set.
        if (!_monitors.ContainsKey(parameterIdentifier))
        {
            _monitors[parameterIdentifier] = new AsyncManualResetEvent(false);
        }
    }

    /// <summary>
    /// Sets the completed.
    /// </summary>
    /// <param name="parameterIdentifiers">The parameter identifiers.</param>
    public static void SetCompleted(IEnumerable<ParameterIdentifier> parameterIdentifiers)
    {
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
            // This throws if the monitor was already disposed, because its entry is gone; the
            // catch below turns that into false as well.
            await _monitors[MonitoredIdentifier].WaitAsync(cancellationTokenSource.Token).ConfigureAwait(false);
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
        // Disposing removes the shared entry even while other monitors for the same identifier are
        // still waiting or about to wait.
        _monitors.Remove(MonitoredIdentifier);
    }
}
