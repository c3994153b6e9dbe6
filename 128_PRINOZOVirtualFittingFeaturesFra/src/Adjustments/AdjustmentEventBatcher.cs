/*
 * Holds back adjustment change notifications until the outermost of possibly nested batched
 * transactions ends. Each CreateBatchedTransaction call increments a shared scope counter and
 * queues its participant once. Disposing the returned transaction decrements the counter. Only
 * when the counter reaches zero does it copy and clear the queue and call
 * HandleBatchedTransactionCompleted on each queued participant. A single lock guards the counter
 * and the queue.
 */
using System.Collections.Generic;
using System.Linq;
using PRINOZO.Common.ComponentFramework;
using PRINOZO.VirtualFitting.Features.Framework.Serialization;
using PRINOZO.Common.Extensions.System;
using PRINOZO.VirtualFitting.Features.Framework.PositionMaps;

namespace PRINOZO.VirtualFitting.Features.Framework.Adjustments
{
  public class AdjustmentEventBatcher : IAdjustmentEventBatcher
  {
    #region Private data

    private UniqueQueue<IBatchParticipant> _adjustmentTransactionQueue;

    private int _transactionScopeCount;

    private readonly IDeserializationNotifier _adjustmentDeserializationNotifier;

    private readonly object _lock = new object();

    #endregion

    #region Constructors

    public AdjustmentEventBatcher(IDeserializationNotifier adjustmentDeserializationNotifier)
    {
      _adjustmentDeserializationNotifier =
        adjustmentDeserializationNotifier.ThrowIfNull(nameof(adjustmentDeserializationNotifier));

      _adjustmentTransactionQueue = new UniqueQueue<IBatchParticipant>();
    }

    #endregion

    #region IAdjustmentBatcher methods

    /// <summary>
    /// Returns a decorator that routes through this batcher, together with the source adjustment,
    /// so callers can choose batched or immediate events.
    /// </summary>
    public BatchedAdjustmentObjects<T> DecorateAdjustmentForBatch<T>(IAdjustment<T> sourceAdjustment)
    {
      sourceAdjustment.ThrowIfNull(nameof(sourceAdjustment));

      return new BatchedAdjustmentObjects<T>(
        new BatchedEventAdjustmentDecorator<T>(sourceAdjustment, this),
        sourceAdjustment);
    }

    internal bool IsInAtomicTransaction
    {
      get { lock (_lock) { return _transactionScopeCount > 0; } }
    }

    internal void TrackAdjustmentForChanges(IBatchParticipant adjustment)
    {
      lock (_lock)
      {
        _adjustmentTransactionQueue.EnqueueIfAbsent(adjustment);
      }
    }

    internal DisposableTransaction CreateBatchedTransaction(IBatchParticipant adjustment)
    {
      lock (_lock)
      {
        ++_transactionScopeCount;
        // This call takes _lock again on the same thread, which C# lock allows because Monitor is
        // reentrant.
        TrackAdjustmentForChanges(adjustment);
      }

      return new DisposableTransaction(() =>
      {
        IReadOnlyList<IBatchParticipant> adjustments = null;
        bool isDeserializing;
        lock (_lock)
        {
          --_transactionScopeCount;
          // Inner scopes return without notifying. With two nested transactions, the first dispose
          // takes the count from 2 to 1 and returns; the second takes it to 0 and flushes.
          if (_transactionScopeCount != 0) return;

          // NOTE: We need to resolve the event handlers outside of this lock to prevent deadlock with tasks that take an opposing
          // lock order.

          // Create a copy of the queue that can be cleared before we trigger the handlers.
          adjustments = _adjustmentTransactionQueue.ToList();
          _adjustmentTransactionQueue.Clear();

          // Read inside the lock so every participant in this flush receives the same
          // deserialization flag.
          isDeserializing = _adjustmentDeserializationNotifier.IsDeserializing ||
                            _adjustmentDeserializationNotifier.IsNotifyingDeserializationCompleted;
        }

        foreach (var participant in adjustments)
        {
          participant.HandleBatchedTransactionCompleted(isDeserializing);
        }
      });
    }

    #endregion
  }
}
