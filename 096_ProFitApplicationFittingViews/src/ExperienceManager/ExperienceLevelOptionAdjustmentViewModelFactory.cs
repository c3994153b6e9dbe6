/*
 * Builds the view models and mediators for choosing a gain experience level. The constructor
 * stores an auto-acclimation side filter and two flags. CreateOptionAdjustmentMediator hands these
 * to each ExperienceLevelOptionAdjustmentMediator it creates. CreateOptionAdjustmentViewModel
 * builds an ExperienceLevelOptionAdjustmentViewModel for the instrument's side, which later reads
 * the Experienced-level flag back from its mediator. SortChoices is passed to each view model to
 * filter and order the offered levels.
 */
using ProFit.Controls.General.WPF;
using ProFit.Application.FittingLogicCore;
using ProFit.Application.FittingViews.AdjustmentBinding;
using ProFit.Framework.Components;
using ProFit.Framework.Undo;
using PRINOZO.VirtualFitting.Features;
using PRINOZO.VirtualFitting.Features.GainAcclimation;
using System.Collections.Generic;
using System.Linq;
using System;
using PRINOZO.VirtualFitting.Features.Framework.Adjustments;

namespace ProFit.Application.FittingViews.ExperienceManager
{
    /// <summary>
    /// Specialized factory for experience level which can handle 3 being available to users even with autoacc on (because that 
    /// is how the starting level is set)
    /// </summary>
    public class ExperienceLevelOptionAdjustmentViewModelFactory : OptionAdjustmentViewModelFactory<GainExperience>
    {
        public ExperienceLevelOptionAdjustmentViewModelFactory(Func<FittingSide, FittingSide> getAutoAccEnabledSideFilterFilter,
                                                                bool enableThreeEvenIfAutoAccIsOn,
                                                                bool useShortNames = false)
            : base(BinauralEnablingMode.OR)
        {
            this.AreBinauralDifferencesSupported = true;
            // The filter is not called here; each mediator calls it when a level is selected, to
            // redirect the side or, on None, drop the change.
            this.GetAutoAccEnabledSideFilter = getAutoAccEnabledSideFilterFilter;
            _enableThreeEvenIfAutoAccIsOn = enableThreeEvenIfAutoAccIsOn;
            _useShortNames = useShortNames;
        }
        public Func<FittingSide,FittingSide> GetAutoAccEnabledSideFilter { get; private set; }

        /// <summary>
        /// The side comes from the fitting instrument, and SortChoices is passed as a method group,
        /// so the view model applies this class's filtering and order.
        /// </summary>
        public override OptionAdjustmentViewModel<GainExperience> CreateOptionAdjustmentViewModel(IFittingInstrument fi, OptionAdjustmentMediator<GainExperience> mediator, AdjustmentInfo<GainExperience> adjustmentInfo)
        {
            return new ExperienceLevelOptionAdjustmentViewModel(mediator,
                                                       fi.Side.ToFittingSide(),
                                                       adjustmentInfo.Adjustment,
                                                       ChoiceToolTipSource,
                                                      SortChoices);
        }

        public override OptionAdjustmentMediator<GainExperience> CreateOptionAdjustmentMediator(Func<bool> applyChangesBinaurally, Pair<AdjustmentInfo<GainExperience>> mediatedAdjustmentInfos, IEventTransactionManager eventTransactionManager)
        {
            return new ExperienceLevelOptionAdjustmentMediator(applyChangesBinaurally, mediatedAdjustmentInfos, eventTransactionManager,this.GetAutoAccEnabledSideFilter,
                _enableThreeEvenIfAutoAccIsOn, _useShortNames);
        }

        /// <summary>
        /// Unknown and TransitionFromElroto are never offered. The rest are listed by descending
        /// index, so the highest index comes first.
        /// </summary>
        protected override IEnumerable<NGIOptionAdjustmentChoice<GainExperience>> SortChoices(IEnumerable<NGIOptionAdjustmentChoice<GainExperience>> choices)
        {
            return choices.Where(c => GainExperience.Unknown != c.Position && GainExperience.TransitionFromElroto != c.Position)
                          .OrderByDescending(c => c.Index);
        }

        /// <summary>
        /// Set only in the constructor, so every mediator from one factory receives the same
        /// values.
        /// </summary>
        private bool _enableThreeEvenIfAutoAccIsOn;
        private bool _useShortNames;
    }
}
