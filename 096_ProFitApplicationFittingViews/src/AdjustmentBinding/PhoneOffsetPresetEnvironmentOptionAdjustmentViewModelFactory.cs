/*
 * Option factory for environment-name adjustments of a preset. It builds preset-environment view
 * models and mediators from the fitting instruments, parent preset indexes and service provider
 * held by its base class, and it forces binaural application off.
 */
using System;
using PRINOZO.VirtualFitting.ComponentFramework.Data;
using ProFit.Application.FittingLogicCore;
using ProFit.Controls.General.WPF;
using ProFit.Framework.Components;

namespace ProFit.Application.FittingViews.AdjustmentBinding
{
    internal class PhoneOffsetPresetEnvironmentOptionAdjustmentViewModelFactory : PresetEnvironmentOptionAdjustmentViewModelFactory
    {
        #region Constructors

        public PhoneOffsetPresetEnvironmentOptionAdjustmentViewModelFactory(
            IReadOnlyPair<IFittingInstrument> fittingInstruments, Pair<int?> parentMemoryIndexes, IServiceProvider serviceProvider) : base(fittingInstruments, parentMemoryIndexes, serviceProvider) { }

        #endregion Constructors

        #region Public Methods

        public override OptionAdjustmentViewModel<EnvironmentName> CreateOptionAdjustmentViewModel(IFittingInstrument fi, OptionAdjustmentMediator<EnvironmentName> mediator, AdjustmentInfo<EnvironmentName> adjustmentInfo)
        {
            // Unlike the base option factory, no environment adjustment is looked up; the preset
            // index itself goes to the view model.
            return new PresetEnvironmentOptionAdjustmentViewModel(adjustmentInfo.PresetIndex, mediator, fi.Side.ToFittingSide(), adjustmentInfo.Adjustment, ChoiceToolTipSource, Sorter);
        }

        public override OptionAdjustmentMediator<EnvironmentName> CreateOptionAdjustmentMediator(Func<bool> applyChangesBinaurally, Pair<AdjustmentInfo<EnvironmentName>> mediatedAdjustmentInfos,
            IEventTransactionManager eventTransationManager)
        {
            // The caller's delegate is replaced, so this mediator always gets a function returning
            // false, whatever was passed in.
            applyChangesBinaurally = () => false;
            // The object initializer copies the factory's IsNameMediated setting onto each new
            // mediator.
            return new PresetEnvironmentOptionAdjustmentMediator(
                applyChangesBinaurally,
                FittingInstruments,
                mediatedAdjustmentInfos,
                ParentPresetIndexes,
                eventTransationManager,
                ServiceProvider,
                CancelPositionChangeFunc)
            {
                IsNameMediated = IsNameMediated
            };
        }

        #endregion Public Methods

        #region Protected Methods

        /// <summary>
        /// Returns choices in the order given. Because Sorter falls back to SortChoices when unset,
        /// view models then keep this order.
        /// </summary>
        protected override System.Collections.Generic.IEnumerable<NGIOptionAdjustmentChoice<EnvironmentName>> SortChoices(System.Collections.Generic.IEnumerable<NGIOptionAdjustmentChoice<EnvironmentName>> choices)
        {
            return choices;
        }

        #endregion Protected Methods
    }
}
