/*
 * Holds one fitting instrument and creates a single-side transaction for it on each request,
 * passing the manager and context through unchanged.
 */
using PRINOZO.Common.Extensions.System;
using JetBrains.Annotations;

namespace ProFit.Application.FittingLogicCore.EventTransactions
{
    [UsedImplicitly]
    internal class MonauralEventTransactionFactory : IMonauralEventTransactionFactory
    {
        private readonly IFittingInstrument _fittingInstrument;

        public MonauralEventTransactionFactory(IFittingInstrument fittingInstrument)
        {
            _fittingInstrument = fittingInstrument.ThrowIfNull(nameof(fittingInstrument));
        }

        public IEventTransaction CreateTransaction(IEventTransactionManager manager, IEventTransactionContext context)
        {
            return new MonauralEventTransaction(manager, _fittingInstrument, context);
        }
    }
}
