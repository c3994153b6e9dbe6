/*
 * Creates the mediator for the transients option adjustment and supplies the instrument pair it
 * reads for each side's environment and ear-to-ear phone streaming state; the base factory is
 * configured with BinauralEnablingMode.OR.
 */
using PRINOZO.VirtualFitting.ComponentFramework.Data;
using ProFit.Application.FittingLogicCore;
using ProFit.Application.FittingViews.AdjustmentBinding;
using ProFit.Application.FittingViews.HearingAidTest.Adjustments.Mediators;
using ProFit.Framework.Components;
using System;


namespace ProFit.Application.FittingViews.HearingAidTest.Adjustments.Factories
{
    public class TransientsOptionAdjustmentViewModelFactory : OptionAdjustmentViewModelFactory<int>
    {
        private readonly IReadOnlyPair<IFittingInstrument> _fittingInstruments;

        public TransientsOptionAdjustmentViewModelFactory(IReadOnlyPair<IFittingInstrument> fittingInstruments)
            : base(BinauralEnablingMode.OR)
        {
            _fittingInstruments = fittingInstruments;
        }

        /// <summary>
        /// Each call produces a new mediator, and the mediator's optional cancel-position callback
        /// is left at its null default.
        /// </summary>
        public override OptionAdjustmentMediator<int> CreateOptionAdjustmentMediator(Func<bool> applyChangesBinaurally, Pair<AdjustmentInfo<int>> mediatedAdjustmentInfos, IEventTransactionManager eventTransactionManager)
        {
            return new TransientsOptionAdjustmentMediator(applyChangesBinaurally, _fittingInstruments, mediatedAdjustmentInfos, eventTransactionManager);
        }
    }
}
