using System;
using PRINOZO.Common.ComponentFramework.Data;
using ProFit.Application.FittingLogicCore.EventTransactions;
using ProFit.Framework.Components;

namespace ProFit.Application.FittingViews
{
    public interface IEventTransactionManager
    {
        /// <summary>
        /// Each method returns an IDisposable that ends the transaction when disposed, so callers
        /// should wrap their work in using. Binaural, prinozo Side and FittingSide variants exist.
        /// </summary>
        IDisposable CreateBinauralEventTransaction(IEventTransactionContext context);

        IDisposable CreateMonauralEventTransaction(IEventTransactionContext context, Side side);

        /// <summary>
        /// Create an event transaction using a fitting side (not a prinozo side)
        /// </summary>
        /// <param name="context">The context in which the event transaction will be created</param>
        /// <param name="side">the fitting side of the instrument to transact with</param>
        /// <returns>An IDisposable that will dispose of the transaction</returns>
        IDisposable CreateEventTransactionForFittingSide(IEventTransactionContext context, FittingSide side);
    }
}
