namespace ProFit.Application.FittingLogicCore.EventTransactions;

using System;

/// <summary>
/// Provides data for the event transaction complete event.
/// </summary>
public class EventTransactionCompleteEventArgs : EventArgs
{
    /// <summary>
    /// Gets the transaction types flags that are now complete.
    /// </summary>
    public TransactionType CompletedTransactionType { get; }

    /// <summary>
    /// Gets the transaction types flags are still remaining.
    /// </summary>
    public TransactionType RemainingTransactionType { get; }

    /// <summary>
    /// Initializes a new instance of the <see cref="EventTransactionCompleteEventArgs"/> class.
    /// </summary>
    /// <param name="completedTransactionType">The transaction types flags that are now complete.</param>
    /// <param name="remainingTransactionType">The transaction types flags are still remaining.</param>
    public EventTransactionCompleteEventArgs(TransactionType completedTransactionType, TransactionType remainingTransactionType)
    {
        // Both values are bit flags, so one instance can report several completed and remaining
        // types at once.
        CompletedTransactionType = completedTransactionType;
        RemainingTransactionType = remainingTransactionType;
    }

    /// <summary>
    /// Checks if all transactions of a certain type have been completed.
    /// </summary>
    /// <param name="typeToCheck">The transaction types flags to check for completion.</param>
    /// <returns>
    ///   <c>True</c> if all transactions of the specified type have been completed; otherwise, <c>false</c>.
    /// </returns>
    public bool AreAllTransactionsOfTypeCompleted(TransactionType typeToCheck)
    {
        // Check if all transactions of the specified type are completed and none are remaining
        return CompletedTransactionType.HasAnyFlag(typeToCheck) && !RemainingTransactionType.HasAnyFlag(typeToCheck);
    }
}
