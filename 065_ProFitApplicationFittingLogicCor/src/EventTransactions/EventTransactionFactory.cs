/*
 * Builds event transactions that all share the one fitting instrument given at construction,
 * pairing it with the caller's manager and undo text.
 */
using PRINOZO.Common.Extensions.System;

namespace ProFit.Application.FittingLogicCore.EventTransactions
{
    internal class EventTransactionFactory : IEventTransactionFactory
    {
        private readonly IFittingInstrument _fittingInstrument;

        public EventTransactionFactory(IFittingInstrument fittingInstrument)
        {
            _fittingInstrument = fittingInstrument.ThrowIfNull(nameof(fittingInstrument));
        }

        public IEventTransaction CreateTransaction(IEventTransactionManager manager, string undoText)
        {
            // Each call returns a new transaction; nothing is cached or tracked here.
            return new EventTransaction(manager, _fittingInstrument, undoText);
        }
    }
}
