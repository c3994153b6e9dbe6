/*
 * Base for managers that hand out aggregate event transactions and track which ones are still
 * open. A subclass builds each aggregate in TryCreateTransaction, usually with
 * CreateTransactionsFromContext. The manager then listens for the aggregate's Disposed event,
 * drops it from the open set and raises TransactionComplete for any types that no other open
 * transaction still holds. Disposing the manager disposes every transaction still open without
 * reporting completion.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;

using ProFit.Application.FittingLogicCore.SessionNotes;
using ProFit.Framework.Components;
using ProFit.Framework.Undo;

namespace ProFit.Application.FittingLogicCore.EventTransactions
{
  public abstract class EventTransactionManager : IEventTransactionManager
  {
    /// <summary>
    /// Holds the open aggregates, added on creation and removed when they are disposed; their types
    /// together form ActiveTransactionType.
    /// </summary>
    private readonly HashSet<IEventTransaction> _transactions;

    internal EventTransactionManager()
    {
      _transactions = new HashSet<IEventTransaction>();
    }
    
    public event EventHandler<EventTransactionCompleteEventArgs> TransactionComplete;

    protected abstract bool TryCreateTransaction(IEventTransactionContext context, [NotNullWhen(true)] out IAggregateEventTransaction eventTransaction);

    public bool IsEmpty => _transactions.Count == 0;

    public TransactionType ActiveTransactionType
    {
      get
      {
        var result = TransactionType.None;
        // Bitwise union over the open transactions; it is None when the set is empty.
        _transactions.ForEach(t => result |= t.TransactionType);
        return result;
      }
    }

    public IEventTransaction CreateEventTransaction(IEventTransactionContext context = null)
    {
      // A null context asks only for EventSupressionOnly.
      context = context ?? new EventTransactionContext(TransactionType.EventSupressionOnly);

      // Only a successful creation is subscribed and tracked. On failure the caller gets the out
      // value exactly as the subclass left it.
      if (TryCreateTransaction(context, out var eventTransaction))
      {
        eventTransaction.Disposed += AggregateEventTransaction_Disposed;
        _transactions.Add(eventTransaction);
      }

      return eventTransaction;
    }

    /// <summary>
    /// Builds one transaction per requested type in CreationOrder. Prinozo suppression is skipped when
    /// there is no controller, for example with a null instrument.
    /// </summary>
    protected static List<IEventTransaction> CreateTransactionsFromContext(IEventTransactionContext context, IFittingInstrument fittingInstrument, ISessionNotesAdjustmentEngine adjustmentEngine, IUndoManager undoManager)
    {
      UndoManagementTransaction undoManagementTransaction = null;
      SessionNotesTransaction sessionNotesTransaction = null;

      var monauralTransactions = new List<IEventTransaction>();

      // Types are visited in CreationOrder, and a type with no case here is skipped, so the
      // returned list keeps that order.
      foreach (var transactionType in context.TypeOfTransactionToCreate.CreationOrder())
      {
        switch (transactionType)
        {
          case TransactionType.FittingDataChangedSupression:
            monauralTransactions.Add(new FittingEventTransaction());
            break;
          case TransactionType.Dormerex2EventSupression:
            var controller = fittingInstrument?.MarketedHearingAidController?.HearingAidController;
            if (controller != null)
            {
              monauralTransactions.Add(new Dormerex2EventSSuppressionTransaction(controller));
            }
            break;
          case TransactionType.Undo:
            undoManagementTransaction = new UndoManagementTransaction(undoManager, context);
            monauralTransactions.Add(undoManagementTransaction);
            break;
          case TransactionType.SessionNotes:
            sessionNotesTransaction = new SessionNotesTransaction(adjustmentEngine, context);
            monauralTransactions.Add(sessionNotesTransaction);
            break;
          default:
            break;
        }
      }

      //This connects the UndoManagementTransaction with the SessionNotesTransaction.  When an Undo item is created by the UndoManagementTransaction, 
      //the corresponding flag needs to be set within the SessionNotesTransaction.
      if (undoManagementTransaction != null && sessionNotesTransaction != null)
      {
        // The handler removes itself after the first UndoItemCreated, so the flag is set once and
        // later events no longer reach it.
        EventHandler onUndoItemCreated = null;
        onUndoItemCreated = (s, e) =>
        {
          sessionNotesTransaction.WasUndoItemCreated = true;
          undoManagementTransaction.UndoItemCreated -= onUndoItemCreated;
        };
        undoManagementTransaction.UndoItemCreated += onUndoItemCreated;
      }

      return monauralTransactions;
    }

    private void AggregateEventTransaction_Disposed(object sender, EventArgs e)
    {
      // Only aggregates are handled. The handler is detached first, so a later Disposed from the
      // same object is ignored.
      if (sender is IAggregateEventTransaction aggregateEventTransaction)
      {
        aggregateEventTransaction.Disposed -= AggregateEventTransaction_Disposed;
        RemoveTransaction(aggregateEventTransaction);
      }
    }
    
    private void RemoveTransaction(IEventTransaction transaction)
    {
      // Once the manager is disposed, nothing is removed or reported. This also keeps the set from
      // changing while Dispose enumerates it.
      if (IsDisposed)
      {
        return;
      }
      
      _transactions.Remove(transaction);

      // Types still held by other open transactions do not count as complete. For example, closing
      // Undo|Prinozo while another Prinozo transaction is open reports only Undo.
      var preTransactionTypes = ActiveTransactionType;
      var completeTransactionTypes = transaction.TransactionType & ~preTransactionTypes;

      if (completeTransactionTypes != TransactionType.None)
      {
        // The arguments carry the newly completed types and the types that are still active.
        TransactionComplete?.Invoke(this, new EventTransactionCompleteEventArgs(completeTransactionTypes, preTransactionTypes));
      }
    }

    public bool IsDisposed { get; private set; }

    public void Dispose()
    {
      if (IsDisposed)
      {
        return;
      }

      // Set before the loop, so each Disposed callback raised by these disposals returns early in
      // RemoveTransaction. Without this it would remove from the set being enumerated and would
      // also raise TransactionComplete.
      IsDisposed = true;

      foreach (var transaction in _transactions)
      {
        transaction.Dispose();
      }

      _transactions.Clear();
    }


  }
}
