/*
 * Builds one aggregate transaction that spans both ear sides. Each side's manager contributes its
 * own transaction, and the binaural level adds the Undo and SessionNotes transactions once for
 * both sides. Either side manager may be absent, but not both. Single-side requests can be routed
 * straight to that side's manager.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Linq;

using PRINOZO.Common.Extensions.System;
using ProFit.Application.FittingLogicCore.SessionNotes;
using ProFit.Framework.Components;
using ProFit.Framework.Undo;

namespace ProFit.Application.FittingLogicCore.EventTransactions
{
  public class BinauralEventTransactionManager : EventTransactionManager, IBinauralEventTransactionManager
  {
    private readonly IReadOnlyPair<IEventTransactionManager> _monauralTransactionManagers;
    private readonly ISessionNotesAdjustmentEngine _adjustmentEngine;
    private readonly IUndoManager _undoManager;

    public BinauralEventTransactionManager(IEventTransactionManager leftManager, IEventTransactionManager rightManager, IUndoManager undoManager, ISessionNotesAdjustmentEngine adjustmentEngine)
    {
      if (leftManager == null && rightManager == null)
      {
        throw new ArgumentException($"At least one of {nameof(leftManager)} or {nameof(rightManager)} must be provided.");
      }

      _undoManager = undoManager.ThrowIfNull(nameof(undoManager));
      _adjustmentEngine = adjustmentEngine.ThrowIfNull(nameof(adjustmentEngine));

      _monauralTransactionManagers = new Pair<IEventTransactionManager>(leftManager, rightManager);
    }

    protected override bool TryCreateTransaction(IEventTransactionContext context, [NotNullWhen(true)] out IAggregateEventTransaction eventTransaction)
    {
      // Undo and SessionNotes are removed from the side context so that each is created only once,
      // below, for both sides together. Example: Undo|FittingDataChangedSupression gives each side
      // only FittingDataChangedSupression.
      var newContext = new EventTransactionContext(context.TypeOfTransactionToCreate & ~TransactionType.SessionNotes & ~TransactionType.Undo);
      var list = new List<IEventTransaction>();

      var leftTransaction = _monauralTransactionManagers.Left?.CreateEventTransaction(newContext);
      if (leftTransaction != null)
      {
        list.Add(leftTransaction);
      }

      var rightTransaction = _monauralTransactionManagers.Right?.CreateEventTransaction(newContext);
      if (rightTransaction != null)
      {
        list.Add(rightTransaction);
      }

      // No instrument is passed here, so this call never adds a Dormerex2EventSupression
      // transaction; that type can only come from the side managers.
      var binauralTransactions = CreateTransactionsFromContext(context, fittingInstrument: null, _adjustmentEngine, _undoManager);
      var disposalOrder = context.TypeOfTransactionToCreate.DisposalOrder().ToList();
      // Side transactions stay first. The binaural ones follow, sorted by the position of their
      // type in DisposalOrder, so the aggregate disposes them in that order. A type missing from
      // that order gets index -1 and sorts ahead of the others.
      list.AddRange(binauralTransactions.OrderBy(t => disposalOrder.IndexOf(t.TransactionType)));

      var transactions = list.ToArray();
      eventTransaction = new AggregateEventTransaction(transactions);

      return eventTransaction != null;
    }
    public IEventTransaction CreateTransactionOnSide(IEventTransactionContext context, FittingSide transactionSides)
    {
      if (!transactionSides.IsSingleSide())
      {
        return CreateEventTransaction(context);
      }
      // A single side goes only to that side's manager and yields null when that side was not
      // supplied. Any other value of transactionSides falls back to the full binaural transaction.
      return _monauralTransactionManagers[transactionSides.ToSide()]?.CreateEventTransaction(context);
    }
  }
}
