/*
 * Groups several event transactions into one disposable unit whose type is the bitwise union of
 * the inner types. Disposing it disposes each inner transaction in the order given, and then
 * raises Disposed so an owning manager can stop tracking it.
 */
using System;
using System.Collections.Generic;

using PRINOZO.Common.Extensions.System;

namespace ProFit.Application.FittingLogicCore.EventTransactions
{
  public class AggregateEventTransaction : IAggregateEventTransaction
  {
    private readonly IList<IEventTransaction> _innerTransactionCollection;
    private bool _disposeAlreadyCalled;

    public event EventHandler Disposed;

    public TransactionType TransactionType { get; }

    public AggregateEventTransaction(params IEventTransaction[] transactions)
    {
      transactions.ThrowIfNullOrEmpty(nameof(transactions));
      _innerTransactionCollection = new List<IEventTransaction>();
      foreach (var transaction in transactions)
      {
        _innerTransactionCollection.Add(transaction);
        TransactionType |= transaction.TransactionType;
      }
    }

    public void Dispose()
    {
      if (_disposeAlreadyCalled)
      {
        return;
      }

      // The flag is set before the inner disposals, so a re-entrant Dispose from an inner
      // transaction or a Disposed handler returns at once.
      _disposeAlreadyCalled = true;

      foreach (var transaction in _innerTransactionCollection)
      {
        transaction.Dispose();
      }

      Disposed?.Invoke(this, EventArgs.Empty);
    }
  }
}
