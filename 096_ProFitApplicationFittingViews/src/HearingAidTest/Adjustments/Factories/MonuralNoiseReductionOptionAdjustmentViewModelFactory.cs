/*
 * Creates the mediator for the noise-reduction option adjustment and hands it the pair of fitting
 * instruments, so it can read each side's preset environment and phone streaming state; the base
 * factory is set up with BinauralEnablingMode.OR.
 */
using ProFit.Application.FittingLogicCore;
using System;
using ProFit.Application.FittingViews.AdjustmentBinding;
using ProFit.Application.FittingViews.HearingAidTest.Adjustments.Mediators;
using ProFit.Framework.Components;

namespace ProFit.Application.FittingViews.HearingAidTest.Adjustments.Factories
{
    public class MonuralNoiseReductionOptionAdjustmentViewModelFactory : OptionAdjustmentViewModelFactory<int>
    {
        private readonly IReadOnlyPair<IFittingInstrument> _fittingInstruments;

        public MonuralNoiseReductionOptionAdjustmentViewModelFactory(IReadOnlyPair<IFittingInstrument> fittingInstruments)
            : base(BinauralEnablingMode.OR)
        {
            _fittingInstruments = fittingInstruments;
        }

        /// <summary>
        /// Each call builds a new mediator, and every mediator from one factory shares the
        /// instrument pair given at construction.
        /// </summary>
        public override OptionAdjustmentMediator<int> CreateOptionAdjustmentMediator(Func<bool> applyChangesBinaurally, Pair<AdjustmentInfo<int>> mediatedAdjustmentInfos, IEventTransactionManager eventTransactionManager)
        {
            return new MonuralNoiseReductionOptionAdjustmentMediator(applyChangesBinaurally, _fittingInstruments, mediatedAdjustmentInfos, eventTransactionManager);
        }
    }
}
