using System.Collections.Concurrent;
using PRINOZO.Common.Extensions.System;

namespace PRINOZO.FCP.Programmers.BLE.WindowsBluetooth;

/// <summary>
/// Records dispose tasks still running per device address and type, so Dispose can wait for them to
/// finish before returning.
/// </summary>
internal sealed class AsynchronousDeviceDisposalLedger : IAsynchronousDeviceDisposalLedger, IDisposable
{
    private readonly ConcurrentDictionary<DeviceAddressAndType, Task> _devicesBeingDisposed = new ConcurrentDictionary<DeviceAddressAndType, Task>();
    private bool _disposed;

    /// <summary>
    /// Returns false when the task is already complete, the key is already tracked, or the ledger
    /// has been disposed; the caller then keeps responsibility for the task.
    /// </summary>
    public bool TryTrackDisposeTask(DeviceAddressAndType uniqueId, Task asynchronousDisposeTask)
    {
        // task has already completed
        if (asynchronousDisposeTask.IsCompleted) return false;

        // already tracking this address
        if (!_devicesBeingDisposed.TryAdd(uniqueId, asynchronousDisposeTask)) return false;

        // we are disposed now
        if (_disposed)
        {
            // The disposed flag is checked after the add, so an entry added while Dispose runs is
            // removed again and does not outlive the ledger.
            _devicesBeingDisposed.TryRemove(uniqueId, out _);
            return false;
        }

        // set the trip wire to wait for it to complete in the case that dispose is called
        _devicesBeingDisposed.AddOrUpdate(uniqueId, asynchronousDisposeTask,
        async (y, task) =>
        {
            try
            {
                await task.ConfigureAwait(false);
            }
            catch
            {
                // We explicitly don't care about the result.
            }

            // Removing the key once the task has finished lets the same device be tracked again
            // later.
            _devicesBeingDisposed.TryRemove(y, out _);
        });
        // True means the entry stays until its wrapped task finishes.
        return true;
    }

    /// <summary>
    /// True while a dispose task for this address and type is still being tracked.
    /// </summary>
    public bool IsKeyPresent(DeviceAddressAndType uniqueId)
    {
        return _devicesBeingDisposed.TryGetValue(uniqueId, out _);
    }

    /// <summary>
    /// Blocks the calling thread until every tracked task has finished, failed or been cancelled.
    /// </summary>
    public void Dispose()
    {
        if (_disposed) return;
        _disposed = true;

        // Keys is a snapshot; entries removed after this point are skipped by TryGetValue below.
        ICollection<DeviceAddressAndType> keys = _devicesBeingDisposed.Keys;
        if (keys.Count == 0) return;

        // This list is finite - we can no longer add any more disposal operations.
        var tasks = new List<Task>(keys.Count);
        foreach (DeviceAddressAndType key in keys)
        {
            if (_devicesBeingDisposed.TryGetValue(key, out Task? task))
                tasks.Add(task);
        }

        try
        {
            // WhenAll throws if any task faulted; that is swallowed so one failure does not stop
            // disposal.
            Task.WhenAll(tasks).AwaitSynchronously();
        }
        catch
        {
            // We explicitly don't care about the result. This is a best-effort situation.
        }
    }
}
