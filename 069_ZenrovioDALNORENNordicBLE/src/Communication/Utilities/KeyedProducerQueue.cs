using Nito.AsyncEx;

using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;

namespace Zenrovio.DALNOREN.NordicBLE.Communication.Utilities;




/// <summary>
/// Single background worker that drains posted items and hands each to one keyed consumer, or to
/// every consumer that accepts broadcasts. Items posted while no consumer is registered are
/// dropped, not held.
/// </summary>
public class KeyedProducerQueue<T, K> : IAsyncWorker, IKeyedProducerQueue<T, K>
    where K : IComparable<K>, IEquatable<K>
{
    private class ProducedItemReport
    {
        public T ProducedItem
        {
            get;
            private set;
        }
        public K KeyToNotify
        {
            get;
            private set;
        }
        public bool Broadcast
        {
            get;
            private set;
        }

        /// <summary>
        /// A key equal to default(K) marks the item as a broadcast, so a consumer registered under
        /// the default key can never receive a keyed post; it only gets broadcasts.
        /// </summary>
        public ProducedItemReport(T value, K key = default(K))
        {
            K valToCheck = key;
            if (EqualityComparer<K>.Default.Equals(valToCheck, default(K)))
            {
                Broadcast = true;
            }
            ProducedItem = value;
            KeyToNotify = key;
        }
    }

    public Task Completion { get; private set; }

    private CancellationTokenSource _workerTokenSource = new CancellationTokenSource();
    private readonly ConcurrentQueue<ProducedItemReport> _producedQueue = new ConcurrentQueue<ProducedItemReport>();
    private readonly ConcurrentDictionary<K, FilterableKeyedConsumer<T,K>> _keyedWorkers = new ConcurrentDictionary<K, FilterableKeyedConsumer<T, K>>();
    private readonly AsyncManualResetEvent _workStartedSignal = new AsyncManualResetEvent();
    private readonly AsyncAutoResetEvent _itemsAvailableSignal = new AsyncAutoResetEvent();



    /// <summary>
    /// Posts the item to the corresponding consumer parameterized by the supplied K
    /// </summary>
    public void PostItem(T itemToPost, K consumerKeysToNotify)
    {
        // Posting with no consumers or an unknown key is a silent no-op; the item is discarded
        // rather than queued for a later consumer.
        if (_keyedWorkers.Count == 0){
            return;
        }
        if (!_keyedWorkers.ContainsKey(consumerKeysToNotify))
        {
            return;
        }
        // The auto-reset signal is set on every post; the worker drains everything before
        // waiting again, so one wake-up covers a burst.
        var queuedItem = new ProducedItemReport(itemToPost, consumerKeysToNotify);

        _producedQueue.Enqueue(queuedItem);

        _itemsAvailableSignal.Set();
    }
    /// <summary>
    /// Posts an item to all registered consumers which are set to accept broadcasts
    /// </summary>
    public void BroadcastItem(T itemToPost)
    {
        if (_keyedWorkers.Count == 0)
        {
            return;
        }
        var queuedItem = new ProducedItemReport(itemToPost);

        _producedQueue.Enqueue(queuedItem);

        _itemsAvailableSignal.Set();
    }
    /// <summary>
    /// With replaceIfExisting false, an existing key makes this return false and keeps the old
    /// consumer. With it true, a lost update race falls back to remove-then-add, and that add can
    /// still fail if another thread re-registers first.
    /// </summary>
    public bool RegisterConsumer(K keyValue, Action<T> consumerCallback, bool acceptBroadcasts, bool replaceIfExisting = false)
    {
        var filterable = new FilterableKeyedConsumer<T, K>(keyValue, consumerCallback, acceptBroadcasts);

        if (replaceIfExisting)
        {
            if (_keyedWorkers.TryGetValue(keyValue, out var existing))
            {
                var result = _keyedWorkers.TryUpdate(keyValue, filterable, existing);
                if (result)
                {
                    return true;
                }
                else
                {
                    _ = _keyedWorkers.TryRemove(keyValue, out var removed);
                }
            }
        }

        return _keyedWorkers.TryAdd(keyValue, filterable);
    }
    public bool RemoveConsumer(K keyValue)
    {
        var result = _keyedWorkers.TryRemove(keyValue, out var removed);
        
        // Removing the last consumer discards anything still queued, including items that consumer
        // had not yet received.
        if (result && _keyedWorkers.Count == 0)
        {
            //no consumers, just bail here, drain the rest of the queue
            while (_producedQueue.TryDequeue(out var _))
            {
                //do nothing with it, don't notify anyone anymore
            }
        }

        return result;
    }
    public void EndWork()
    {
        //shut everything down and bail out completely
        if (!_workerTokenSource.IsCancellationRequested)
            _workerTokenSource.Cancel();
        // Set then Reset releases anyone currently waiting on spin-up and leaves the event
        // unsignaled for the next StartWork.
        _workStartedSignal.Set();
        _workStartedSignal.Reset();

        //clear out the consumers and anything waiting inside the queue
        _keyedWorkers.Clear();

        while (_producedQueue.TryDequeue(out var _))
        {
            //do nothing with it, don't notify anyone anymore
        }
    }
    /// <summary>
    /// Returns Completion unawaited so the caller chooses how to wait; awaiting here could block
    /// depending on the synchronization context.
    /// </summary>
    public Task EndWorkAndConsumeCompletion()
    {
        EndWork();
        //do not await this, or this may hang the task just based on your calling context!
        //just return the Task to the caller for awaitage
        return Completion;
    }
    private async Task ProducerConsumerReportingTask()
    {
        //notifies outer threads that this work is ready to roll
        _workStartedSignal.Set();
        //reset the work started signal in case this work gets terminated early, our outer PC dances can use it safely.
        try
        {
            while (!_workerTokenSource.IsCancellationRequested)
            {
                try
                {
                    // Exceptions thrown by a consumer callback are swallowed by the inner catch,
                    // so one failing consumer neither stops the loop nor reaches other consumers'
                    // results.
                    while (_producedQueue.TryDequeue(out var prodReport))
                    {
                        var consumerToken = _workerTokenSource.Token; //ref same token for cancellation
                        consumerToken.ThrowIfCancellationRequested();
                        try
                        {
                            if (prodReport.Broadcast)
                            {
                                // send it to everything that accepts broadcasts
                                var consumers = _keyedWorkers.Values.ToList();
                                foreach (var consumer in consumers)
                                {
                                    if (consumer?.AcceptBroadcasts != true)
                                        continue;

                                    consumerToken = _workerTokenSource.Token;
                                    consumerToken.ThrowIfCancellationRequested();
                                    consumer?.Callback?.Invoke(prodReport.ProducedItem);
                                }

                            }
                            else if (_keyedWorkers.TryGetValue(prodReport.KeyToNotify, out var subscriber))
                            {
                                subscriber?.Callback?.Invoke(prodReport.ProducedItem);
                            }
                        }
                        catch {}
                    }

                    // Cancellation while waiting surfaces as OperationCanceledException, which
                    // ends the loop below.
                    await _itemsAvailableSignal.WaitAsync(_workerTokenSource.Token).ConfigureAwait(false);
                }
                catch (OperationCanceledException) {
                    break;
                }
            }
        }
        finally
        {
            _workStartedSignal.Reset(); 
        }
    }

    public bool SetAcceptsBroadcasts(K keyValue, bool acceptBroadcasts)
    {
        if (_keyedWorkers.TryGetValue(keyValue, out var val))
        {
            val.AcceptBroadcasts = acceptBroadcasts;
            return true;
        }

        return false;
    }

    /// <summary>
    /// The token parameter is not observed by the worker; only EndWork cancels it. A cancelled
    /// source is replaced so the queue can be restarted after EndWork.
    /// </summary>
    public void StartWork(CancellationToken token)
    {
        if (Completion?.IsCompleted == false)
        {
            throw new InvalidOperationException("Work has already started.");
        }

        if (_workerTokenSource.IsCancellationRequested)
        {
            _workerTokenSource?.Dispose();
            _workerTokenSource = new CancellationTokenSource();
        }
        Completion = Task.Run(async () =>
        {
            await ProducerConsumerReportingTask().ConfigureAwait(false);
        }); 
    }

    public Task StartWorkAndWaitForSpinup(CancellationToken token)
    {
        StartWork(token);
        return _workStartedSignal.WaitAsync(token);
    }

    public void Dispose()
    {
        EndWork();
        _workerTokenSource.Dispose();
    }
}




/// <summary>
/// Identity is the key alone: two consumers with different callbacks but equal keys compare as
/// equal.
/// </summary>
public class FilterableKeyedConsumer<T, K> : IComparable<FilterableKeyedConsumer<T, K>>, IEquatable<FilterableKeyedConsumer<T, K>>
    where K : IComparable<K>, IEquatable<K>
{
    public K Key
    {
        get;
        protected set;
    }
    public Action<T> Callback
    {
        get;
        protected set;
    }
    public bool AcceptBroadcasts
    {
        get;
        set;
    }

    public FilterableKeyedConsumer(K key, Action<T> callback, bool acceptBroadcasts = false)
    {
        Key = key;
        Callback = callback;
        AcceptBroadcasts = acceptBroadcasts;
    }

   
    public int CompareTo(FilterableKeyedConsumer<T, K> other)
    {
        return this.Key.CompareTo(other.Key);
    }

    public bool Equals(FilterableKeyedConsumer<T, K> other)
    {
        return this.Key.CompareTo(other.Key) == 0;
    }
}
