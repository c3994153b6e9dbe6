/*
 * Holds one callback per key and, on Report, invokes the callback for that key synchronously on
 * the caller's thread, so one caller's reports reach it in call order. Reports for unknown keys
 * are dropped, and broadcast filtering is not supported.
 */
using System;
using System.Collections.Concurrent;
namespace Zenrovio.DALNOREN.NordicBLE.Communication.Utilities;


public class OrderedReporterKeyed<K,T> : IOrderedReporterKeyed<K, T>, IDisposable
    where K : IComparable<K>, IEquatable<K>
{
    readonly ConcurrentDictionary<K, Action<T>> _callbacks = new ConcurrentDictionary<K, Action<T>>();

    /// <summary>
    /// acceptBroadcasts is ignored; TryAdd returns false and keeps the existing callback when the
    /// key is already registered.
    /// </summary>
    public bool RegisterCallback(K key, Action<T> progress, bool acceptBroadcasts)
    {
       return _callbacks.TryAdd(key, progress);
    }

    public bool RemoveCallback(K key)
    {
        return _callbacks.TryRemove(key, out var _);
    }

    public bool SetBroadcastFilter(K key, bool acceptBroadcasts)
    {
        throw new NotSupportedException();
    }

    public void Clear()
    {
        _callbacks.Clear();
    }

    public void Report(K key, T item)
    {
        if (_callbacks.TryGetValue(key, out var report))
        {
            report?.Invoke(item);
        }
    }
    private bool disposedValue;
    /// <summary>
    /// Clears the callbacks on the first call only; later calls do nothing.
    /// </summary>
    protected virtual void Dispose(bool disposing)
    {
        if (!disposedValue)
        {
            if (disposing)
            {
                _callbacks.Clear();
            }           
            disposedValue = true;
        }
    }

    public void Dispose()
    {
        // Do not change this code. Put cleanup code in 'Dispose(bool disposing)' method
        Dispose(disposing: true);
    }
}
