/*
 * Backs a launcher for the experience manager page: it reports whether the page applies, exposes
 * the navigation command and builds a per-side tooltip describing each instrument's manual gain
 * acclimation level. SetActive captures the left and right experience-level adjustments into
 * _adjustments and SetInactive clears them, so the tooltip getter depends on the view model being
 * active. The support checks look for automatic gain acclimation on the instruments and report the
 * launcher as supported only where it is absent.
 */
using ProFit.Application.FittingViews.AdjustmentBinding;
using ProFit.Application.FittingLogicCore;
using PRINOZO.Common.ComponentFramework;
using PRINOZO.Common.ComponentFramework.Data;
using ProFit.Controls.General.WPF;
using ProFit.Framework.Components;
using System.ComponentModel.Composition;
using System.Windows.Input;
using PRINOZO.VirtualFitting.Features;
using PRINOZO.VirtualFitting.Features.GainAcclimation;
using PRINOZO.VirtualFitting.Features.Framework.Adjustments;
using ProFitStringEnums;

namespace ProFit.Application.FittingViews.ExperienceManager
{
    [Export]
    [PartCreationPolicy(CreationPolicy.NonShared)]
    public class LaunchExperienceManagerViewModel : AdjustmentFittingViewModel
    {
        /// <summary>
        /// Left and right manual experience-level adjustments, filled by SetActive and null while
        /// inactive; an entry is null when that side has no virtual hearing aid or no gain
        /// acclimation feature.
        /// </summary>
        private Pair<IAdjustment<GainExperience>> _adjustments;
        /// <summary>
        /// Holds the most recently built tooltip; the getter rebuilds it on every read.
        /// </summary>
        private BinauralToolTip _PushButtonToolTip;

        [ImportingConstructor]
        public LaunchExperienceManagerViewModel([Import] IFittingViewModelContext context) : base(context)
        {
        }

        public bool IsExperienceManagerSupported
        {
            get
            {
                if (BirthDateManager.IsExperienceManagerSupported())
                {
                    // True when automatic gain acclimation is absent; because the null-conditional
                    // short-circuits the whole chain, a missing virtual hearing aid gives null ==
                    // null, which is also true.
                    return ((IComponentContainer)GetACurrentFittingInstrument().VirtualHearingAid)?.GetComponent<IGainAcclimationFeature>().AutomaticGainAcclimation == null;
                }
                else
                {
                    return false;
                }
            }
        }

        /// <summary>
        /// Resolved through the base class's navigation lookup, selecting the experience manager
        /// target.
        /// </summary>
        public ICommand ShowExperienceManagerCommand => GetNavigationCommand(commands => commands.NavigateToExperienceManager);

        public bool AnySideSupportsAutoAcclimatization
        {
            get
            {
                foreach (var side in SupportedSide.GetSingleDormerex2SideIterator())
                {
                    // Returns at the first side with automatic acclimation; a side without a
                    // virtual hearing aid yields null and is skipped.
                    if (((IComponentContainer)GetInstrument(side).VirtualHearingAid)?.GetComponent<IGainAcclimationFeature>().AutomaticGainAcclimation != null)
                    {
                        return true;
                    }
                }
                return false;
            }
        }

        public BinauralToolTip PushButtonToolTip
        {
            get
            {
                // Records only sides that produced non-blank text, so inactive sides and sides
                // without a hearing aid are left out of the tooltip's side.
                SideHelper sideHelper = new SideHelper();
                Pair<string> toolTips = new Pair<string>(string.Empty, string.Empty);
                foreach (var side in this.CurrentSide.GetSingleDormerex2SideIterator())
                {
                    if (IsInstrumentActive(GetInstrument(side)))
                    {
                        // Requires SetActive to have run, since _adjustments is null otherwise.
                        var tooltip = GetExperienceLevelStatus(side, _adjustments[side]);
                        if (!string.IsNullOrWhiteSpace(tooltip))
                        {
                            toolTips.SetValue(side, tooltip);
                            sideHelper.Add(side);
                        }
                    }
                } 
                // Each read creates a new tooltip from the collected per-side texts, the shared
                // gain compensation heading and the CROS transmitter side.
                _PushButtonToolTip = new BinauralToolTip(sideHelper.Side, UITranslator.GetString(ProFitStringKeys.ExperienceManager_GainCompensation_ToolTip), toolTips.GetValue(FittingSide.Binaural), toolTips.GetValue(FittingSide.Right), this.CrosTransmitterSide);
                return _PushButtonToolTip;
            }
        }

        protected override void SetActive()
        {
            base.SetActive();
            // Captures each side independently; a missing hearing aid or gain acclimation feature
            // leaves that side's entry null instead of failing.
            _adjustments = new Pair<IAdjustment<GainExperience>>(((IComponentContainer)GetInstrument(Side.Left).VirtualHearingAid)?.GetComponent<IGainAcclimationFeature>()?.ManualGainAcclimation.ExperienceLevel, ((IComponentContainer)GetInstrument(Side.Right).VirtualHearingAid)?.GetComponent<IGainAcclimationFeature>()?.ManualGainAcclimation.ExperienceLevel);
        }

        protected override void SetInactive()
        {
            base.SetInactive();
            // After this, tooltip reads are valid only once SetActive runs again.
            _adjustments = null;
        }

        private string GetExperienceLevelStatus(Side side, IAdjustment<GainExperience> adjustment)
        {
            // Checked before the adjustment is touched, so a side whose entry in _adjustments is
            // null returns empty text and adds nothing to the tooltip.
            if(GetInstrument(side).VirtualHearingAid == null)
            {
                return string.Empty;
            }
            if (adjustment.Position.Name == GainExperience.Novice)
            {
                return UITranslator.GetString(ProFitStringKeys.ExperienceManager_NewToHearingAids_Tooltip);
            }
            else if (adjustment.Position.Name == GainExperience.Familiar)
            {
                return UITranslator.GetString(ProFitStringKeys.ExperienceManager_WithHearingAidsForAWhile_Tooltip);
            }
            else if (adjustment.Position.Name == GainExperience.Experienced || adjustment.Position.Name == GainExperience.Unknown)
            {
                // Experienced and Unknown share the one-year text.
                return UITranslator.GetString(ProFitStringKeys.ExperienceManager_WithHearingAidsForAYear_Tooltip);
            }
            else if (adjustment.Position.Name == GainExperience.ExtraGain)
            {
               return UITranslator.GetString(ProFitStringKeys.ExperienceManager_Turbopower_Tooltip);

            }
            else
            {
                // Any level not matched above, for example a name outside these five, falls back
                // to the average-experience text.
                return UITranslator.GetString(ProFitStringKeys.ExperienceManager_AverageExperience_Tooltip);
            }
        }
    }
}
