/*
 * Single-side event transaction. When the context is null or requests suppression, it opens a
 * serialization transaction, a target-changed suppression and a model-changed suppression on the
 * instrument. Any of these is skipped when the chain leading to it is null. Disposal ends them in
 * reverse order of opening.
 */
using System;
using PRINOZO.Common.Extensions.System;
using PRINOZO.VirtualFitting.HearingAid;
using PRINOZO.VirtualFitting.Services.TargetGeneration;
using ProFit.Application.FittingLogicCore.SessionNotes;

namespace ProFit.Application.FittingLogicCore.EventTransactions
{
    internal class MonauralEventTransaction : EventTransaction
    {
        private readonly IFittingInstrument _fittingInstrument;
        private readonly IDisposable _serializationTransaction;
        private readonly IDisposable _modelChangedEventSuppression;
        private readonly IDisposable _targetChangedEventSuppression;

        public MonauralEventTransaction(IEventTransactionManager manager, IFittingInstrument fittingInstrument, IEventTransactionContext context)
            : base(manager, fittingInstrument.FittingDataManager.AdjustmentEngine, context)
        {
            _fittingInstrument = fittingInstrument.ThrowIfNull(nameof(fittingInstrument));

            // Only supress use change events if the context says to
            if (context == null || context.UseDormerex2EventSuppression)
            {
                _serializationTransaction = _fittingInstrument.VirtualHearingAid?.SerializationOrchestrator?.BeginSerializationTransaction();
                _targetChangedEventSuppression = _fittingInstrument.MarketedHearingAidController?.HearingAidController?.GetComponent<ITargetGenerationService>()?.TargetChangedEventSuppressor
                    .BeginTransaction();
                _modelChangedEventSuppression = _fittingInstrument.MarketedHearingAidController?.HearingAidController?.Model?.ModelChangedEventSuppressor.BeginTransaction();
            }
        }

        protected override void DisposeInternal()
        {
            // These are closed in the reverse order from the constructor: model, then target, then
            // serialization.
            _modelChangedEventSuppression?.Dispose();
            _targetChangedEventSuppression?.Dispose();
            _serializationTransaction?.Dispose();
        }
    }
}
