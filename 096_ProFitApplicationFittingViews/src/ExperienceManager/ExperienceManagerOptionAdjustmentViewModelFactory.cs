/*
 * Factory for the experience-level mediator and its per-side view models. Every mediator it
 * creates receives the side filter, the Experienced-enable flag and the short-name flag given to
 * this factory's constructor. Choices are filtered and reordered before display.
 */
using ProFit.Application.FittingLogicCore;
using ProFit.Application.FittingViews.AdjustmentBinding;
using ProFit.Controls.General.WPF;
using ProFit.Framework.Components;
using PRINOZO.VirtualFitting.Features.GainAcclimation;
using System;
using System.Collections.Generic;
using System.Linq;


namespace ProFit.Application.FittingViews.ExperienceManager
{
    public class ExperienceManagerOptionAdjustmentViewModelFactory : OptionAdjustmentViewModelFactory<GainExperience>
    {
        private bool _enableThreeEvenIfAutoAccIsOn;
        private bool _useShortNames;
        /// <summary>
        /// Stored as given and handed to every mediator this factory creates; if it is null, the
        /// mediator does not filter sides.
        /// </summary>
        public Func<FittingSide, FittingSide> GetAutoAccEnabledSideFilter { get; private set; }

        public ExperienceManagerOptionAdjustmentViewModelFactory(Func<FittingSide, FittingSide> getAutoAccEnabledSideFilterFilter, bool enableThreeEvenIfAutoAccIsOn, bool useShortNames = false) : base(BinauralEnablingMode.OR)
        {
            AreBinauralDifferencesSupported = true;
            GetAutoAccEnabledSideFilter = getAutoAccEnabledSideFilterFilter;
            _enableThreeEvenIfAutoAccIsOn = enableThreeEvenIfAutoAccIsOn;
            _useShortNames = useShortNames;
        }

        public override OptionAdjustmentViewModel<GainExperience> CreateOptionAdjustmentViewModel(IFittingInstrument fi, OptionAdjustmentMediator<GainExperience> mediator, AdjustmentInfo<GainExperience> adjustmentInfo)
        {
            // The side comes from the instrument, converted to a FittingSide. The factory's own
            // SortChoices is passed so that the base view model applies the filter and ordering
            // below.
            return new ExperienceManagerOptionAdjustmentViewModel(mediator, fi.Side.ToFittingSide(), adjustmentInfo.Adjustment, this.ChoiceToolTipSource, SortChoices);
        }

        public override OptionAdjustmentMediator<GainExperience> CreateOptionAdjustmentMediator(Func<bool> applyChangesBinaurally, Pair<AdjustmentInfo<GainExperience>> mediatedAdjustmentInfos, IEventTransactionManager eventTransactionManager)
        {
            // The two flags are copied into each new mediator at creation, so mediators created
            // earlier are not affected by anything that happens to this factory afterward.
            return new ExperienceManagerOptionAdjustmentMediator(applyChangesBinaurally, mediatedAdjustmentInfos, eventTransactionManager, GetAutoAccEnabledSideFilter, _enableThreeEvenIfAutoAccIsOn, _useShortNames);
        }

        protected override IEnumerable<NGIOptionAdjustmentChoice<GainExperience>> SortChoices(IEnumerable<NGIOptionAdjustmentChoice<GainExperience>> choices)
        {
            // Unknown and TransitionFromElroto never appear, and the rest are listed by descending
            // Index, so choices with indexes 0, 1, 2 and 3 show as 3, 2, 1, 0.
            return choices.Where(c => GainExperience.Unknown != c.Position && GainExperience.TransitionFromElroto != c.Position).OrderByDescending(c => c.Index);
        }
    }
}
