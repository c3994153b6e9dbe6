/*
 * Factory that makes the automatic-acclimation view model use its own mediator. It keeps the side
 * filter and the per-ear acclimation sub-features until the base asks it for a mediator, then
 * passes them to that mediator.
 */
using ProFit.Application.FittingLogicCore.EventTransactions;
using ProFit.Application.FittingViews.AdjustmentBinding;
using ProFit.Framework;
using ProFit.Framework.Components;
using System;
using PRINOZO.VirtualFitting.Features.GainAcclimation;

namespace ProFit.Application.FittingViews.ExperienceManager
{
    internal class AutoAcclimationEnabledAdjustmentViewModelFactory : BooleanAdjustmentViewModelFactory
    {
        private readonly Pair<IManualGainAcclimationSubFeature> _manualGainAcclimationSubFeatures;
        /// <summary>
        /// Passed unchanged to every mediator this factory creates.
        /// </summary>
        public Func<FittingSide,FittingSide> _enabledSideFilter { get; }

        public AutoAcclimationEnabledAdjustmentViewModelFactory(Func<FittingSide,FittingSide> enabledSideFilter, Pair<IManualGainAcclimationSubFeature> manualGainAcclimationSubFeatures)
        {
            _enabledSideFilter = enabledSideFilter;
            _manualGainAcclimationSubFeatures = manualGainAcclimationSubFeatures;
        }

        /// <summary>
        /// Only the adjustment infos and the transaction manager come from the caller. The binaural
        /// rule is fixed inside AutoAcclimationEnabledAdjustmentMediator, so the
        /// applyChangesBinaurally argument does not reach it.
        /// </summary>
        public override BooleanAdjustmentMediator CreateBooleanAdjustmentMediator(
            Func<bool> applyChangesBinaurally,
            Pair<AdjustmentInfo<bool>> booleanAdjustmentInfos, IEventTransactionManager eventTransactionManager)
        {
            return new AutoAcclimationEnabledAdjustmentMediator(booleanAdjustmentInfos, eventTransactionManager,_enabledSideFilter,_manualGainAcclimationSubFeatures);
        }
    }
}
