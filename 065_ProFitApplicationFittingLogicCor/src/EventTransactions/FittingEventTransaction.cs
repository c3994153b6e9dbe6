namespace ProFit.Application.FittingLogicCore.EventTransactions;

using System;

/// <summary>
/// Represents a fitting data change suppression transaction.
/// </summary>
public class FittingEventTransaction : IEventTransaction
{
    /// <summary>Gets the transaction type.</summary>
    /// <value>
    /// <see cref="TransactionType.FittingDataChangedSupression"/>
    /// </value>
    public TransactionType TransactionType => TransactionType.FittingDataChangedSupression;

    /// <inheritdoc cref="IDisposable" />
    public void Dispose()
    { }
}
