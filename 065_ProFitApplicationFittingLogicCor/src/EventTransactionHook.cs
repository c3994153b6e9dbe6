using ProFit.Application.FittingLogicCore.EventTransactions;
using System;
using System.Linq;

namespace ProFit.Application.FittingLogicCore;

/// <summary>
/// Represents a function that should be called after a specific fitting event transaction is completed
/// </summary>
public class EventTransactionHook : IDisposable
{
    private readonly IEventTransactionManager _transactionManager;
    private readonly Action? _hookAction;
    private readonly TransactionType _transactionType;
    private int _invocationCount;

    public EventTransactionHook(IEventTransactionManager transactionManager, TransactionType registeredType, Action? hookAction) 
    {
        _transactionManager = transactionManager;
        _hookAction = hookAction;
        _transactionType = registeredType;

        // The manager's event keeps a reference to this hook until Dispose unsubscribes it.
        _transactionManager.TransactionComplete += TransactionManager_TransactionComplete;
    }
    /// <summary>
    /// Unsubscribes from transaction completion and discards any pending invocations
    /// </summary>
    public void Dispose()
    {
        _transactionManager.TransactionComplete -= TransactionManager_TransactionComplete;
        // Clearing the count here means actions held by an unfinished transaction are dropped
        // rather than fired after disposal.
        _invocationCount = 0;
    }
    /// <summary>
    /// Allows the hook action to be triggered multiple times within a transaction but only fires once when the transaction is completed
    /// </summary>
    public void FireOnce()
    {
        // Flags are matched with HasAnyFlag, so a hook registered for several types defers while
        // any one of them is active.
        if (_transactionManager.ActiveTransactionType.HasAnyFlag(_transactionType))
        {
            // If the transaction is current hold action
            _invocationCount++;
        }
        else
            // If the transaction it complete fire
            _hookAction?.Invoke();
    }
    /// <summary>
    /// Fires the pending hook action once all transactions of the registered type are completed
    /// </summary>
    private void TransactionManager_TransactionComplete(object? sender, EventTransactionCompleteEventArgs e)
    {
        // Fires only when no transaction of the registered type is still open, so nested
        // transactions defer to the outermost completion.
        if (e.AreAllTransactionsOfTypeCompleted(_transactionType))
            UpdateInvocations();
    }
    /// <summary>
    /// Fires the action if it is greater than 0
    /// </summary>
    private void UpdateInvocations()
    {
        // However many calls were held, the action runs once; with no held calls, a completed
        // transaction fires nothing.
        if (_invocationCount > 0)
        {
            _hookAction?.Invoke();
            // Reset after invoking, so a call made by the action itself is not lost.
            _invocationCount = 0;
        }
    }
}
