using System;

namespace PRINOZO.VirtualFitting.Features.Framework.EventSuppression
{
    /// <summary>
    /// Holds back model-changed events while a transaction is open; <see cref="OuterTransactionFinished"/> tells when
    /// the outermost one ends.
    /// </summary>
    public interface IModelChangedEventSuppressor
    {
        event EventHandler OuterTransactionFinished;

        bool TransactionCurrentlyInProgress { get; }

        IDisposable BeginTransaction();
    }
}
