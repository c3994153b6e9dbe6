/*
 * View model for the experience-level panel. On each refresh it rebuilds a binaural composite of
 * experience-level adjustments through the factory and copies the current side's per-choice
 * tooltips onto the binaural choices. It then announces the automatic-acclimation properties,
 * which query the instruments on every read. The same data drives the side filter given to the
 * factory, so selections are narrowed to sides that are not in automatic mode.
 */
using ProFit.Application.FittingLogicCore;
using ProFit.Application.FittingViews.AdjustmentBinding;
using ProFit.Controls.General.WPF;
using ProFit.Framework.Components;
using PRINOZO.VirtualFitting.Features.GainAcclimation;
using ProFitStringEnums;
using System.ComponentModel.Composition;
using System.Linq;


namespace ProFit.Application.FittingViews.ExperienceManager
{
    /// <summary>
    /// NonShared creation gives every importer its own instance.
    /// </summary>
    [Export]
    [PartCreationPolicy(CreationPolicy.NonShared)]
    public class ExperienceManagerOptionRadioButtonViewModel : AdjustmentFittingViewModel
    {
        private IBestFitProvider _bestFitProvider;
        private BinauralOptionAdjustmentCompositeViewModel _ExperienceManagerAdjustment;
        private bool _showTitleRow;

        [ImportingConstructor]
        public ExperienceManagerOptionRadioButtonViewModel(IFittingViewModelContext context, IBestFitProvider bestFitProvider) : base(context)
        {
            _bestFitProvider = bestFitProvider;
        }
        
        public BinauralOptionAdjustmentCompositeViewModel ExperienceManagerAdjustment
        {
            get
            {
                return _ExperienceManagerAdjustment;
            }

            set
            {
                SetProperty(ref _ExperienceManagerAdjustment, value, nameof(ExperienceManagerAdjustment));
            }
        }

        public bool ShowTitleRow
        {
            get { return _showTitleRow; }
            set { SetProperty(ref _showTitleRow, value, nameof(ShowTitleRow)); }
        }
        
        protected override void RefreshAdjustmentViewModels()
        {
            // The factory is created with enableThreeEvenIfAutoAccIsOn false and short names left
            // off. As a result, Experienced is disabled in every per-side view model and the
            // choices use the full translated level names.
            this.ExperienceManagerAdjustment = this.RefreshAdjustmentViewModel(this.ExperienceManagerAdjustment,
                                                                                        new ExperienceManagerOptionAdjustmentViewModelFactory(GetAutoAccEnabledSideFilter, false),
                                                                                         GetExperienceManagerLevelAdjustment);

            if (this.ExperienceManagerAdjustment?.ActiveAdjustment is BinauralOptionAdjustmentViewModel<GainExperience>)
            {
                // The Right adjustment supplies the tooltips only when the current side is Right;
                // for Left or Binaural the Left list is used. Tooltips are matched by position,
                // which requires both lists to hold the same choices in the same order.
                var tooltips = ((this.CurrentSide == FittingSide.Right) ? this.ExperienceManagerAdjustment.RightAdjustment : this.ExperienceManagerAdjustment.LeftAdjustment).AvailableChoices.Select((choice, idx) => choice.ToolTip).ToList();

                int index = 0;
                foreach (var choice in this.ExperienceManagerAdjustment.ActiveAdjustment.AvailableChoices)
                {
                    (choice as BinauralOptionAdjustmentChoice<GainExperience>).SetCustomBinauralTooltip(tooltips[index]);
                    index++;
                }
            }

            // These properties are computed and have no backing field, so they must be announced
            // by hand after a refresh, or bindings keep their stale values.
            RaisePropertyChanged(() => ShowAutoAccWarning);
            RaisePropertyChanged(() => AutoAccEnabledRight);
            RaisePropertyChanged(() => AutoAccEnabledLeft);
            RaisePropertyChanged(() => AutoAccEnabledSide);
        }

        private AdjustmentInfo<GainExperience> GetExperienceManagerLevelAdjustment(IFittingInstrument fi)
        {
            // Each step is null-conditional, so an instrument without a virtual hearing aid or
            // without the acclimation feature yields a null entity rather than an exception.
            var entity = fi.VirtualHearingAid?.GetComponent<IGainAcclimationFeature>()?.ManualGainAcclimation?.ExperienceLevel;
            return AdjustmentFittingViewModel.CreateAdjustmentInfo<GainExperience>(entity,
                new AdjustmentUndoTextInfo(ProFit.Framework.Components.UITranslator.GetString(ProFitStringKeys.FittingViews_GainAcclimation_Experience_Level), false, UndoTextTypeOption.UseBaseText));
        }

        /// <summary>
        /// Starts from the requested side and removes each side whose instrument is in automatic
        /// mode; the mediator ignores the request when the result is None. Each AutoAcc property
        /// read here queries the instruments again.
        /// </summary>
        private FittingSide GetAutoAccEnabledSideFilter(FittingSide side)
        {
            SideHelper sideHelper = new SideHelper(side);
            if (AutoAccEnabledRight)
            {
                sideHelper.Remove(FittingSide.Right);
            }
            if (AutoAccEnabledLeft)
            {
                sideHelper.Remove(FittingSide.Left);
            }

            return sideHelper.Side;
        }

        public bool ShowAutoAccWarning
        {
            get
            {
                // Requires every instrument on the iterated sides to have a virtual hearing aid
                // and the acclimation feature. Returns true as soon as one of them is in automatic
                // mode.
                foreach (var side in CurrentSide.GetSingleDormerex2SideIterator())
                {
                    if (GetInstrument(side).VirtualHearingAid.GetComponent<IGainAcclimationFeature>().IsInAutomaticMode)
                    {
                        return true;
                    }
                }
                return false;
            }
        }

        public FittingSide AutoAccEnabledSide
        {
            get
            {
                // Collects the sides whose instrument is in automatic mode, so Left and Right
                // below can each test membership.
                SideHelper sideHelper = new SideHelper();
                foreach (var side in CurrentSide.GetSingleDormerex2SideIterator())
                {
                    if (GetInstrument(side).VirtualHearingAid.GetComponent<IGainAcclimationFeature>().IsInAutomaticMode)
                    {
                        sideHelper.Add(side);
                    }
                }
                return sideHelper.Side;
            }
        }

        public bool AutoAccEnabledLeft
        {
            // Recomputes AutoAccEnabledSide on each read, and so queries every instrument each
            // time.
            get { return AutoAccEnabledSide.IsSideIncluded(FittingSide.Left); }
        }

        public bool AutoAccEnabledRight
        {
            get { return AutoAccEnabledSide.IsSideIncluded(FittingSide.Right); }
        }
    }
}
