/*
 * Drives a graph indicator button for automatic gain acclimation that, when clicked, records a
 * tracking event and then navigates to the experience manager. The navigation command is built
 * once in the constructor. SetActive looks up the acclimation sub-feature on the virtual hearing
 * aid and subscribes to its IsEnabled and IsPaused position changes, and each change re-raises
 * IsAvailable and ToolTip. SetInactive removes both handlers from the same feature instance. The
 * button counts as available only when the base allows it, the feature is enabled and the
 * navigation command reports itself available.
 */
using System;
using System.ComponentModel.Composition;
using System.Windows.Input;
using PRINOZO.VirtualFitting.Features;
using PRINOZO.VirtualFitting.Features.Framework;
using PRINOZO.VirtualFitting.Features.GainAcclimation;
using ProFit.Application.FittingViews.FittingGraphs.ViewModels;
using ProFit.Controls.General.WPF;
using ProFit.DataTracking;
using ProFit.Framework.Components;
using Zenrovio.Shared.Framework.MVVM;
using ProFitStringEnums;

namespace ProFit.Application.FittingViews.FittingGraphs
{
    [Export]
    [PartCreationPolicy(CreationPolicy.NonShared)]
    public class AutoAccGraphIndicatorButtonViewModel : GraphIndicatorButtonViewModelBase
    {
        /// <summary>
        /// Stays null when GetNavigationCommand yields no IButtonCommand; Command then returns null
        /// and IsAvailable evaluates to false through the null-conditional check.
        /// </summary>
        private readonly IButtonCommand _navigationCommand = default;
        /// <summary>
        /// Assigned in SetActive and left null when there is no virtual hearing aid, which makes
        /// ToolTip null and IsAvailable false.
        /// </summary>
        private IAutomaticGainAcclimationSubFeature _feature = null;
        
        [ImportingConstructor]
        public AutoAccGraphIndicatorButtonViewModel(IFittingViewModelContext vmContext)
            : base(vmContext)
        {
            if (GetNavigationCommand(navServices => navServices.NavigateToExperienceManager) is IButtonCommand command)
            {
                // The wrapper's execute override records the click first and then runs the
                // original command with the same parameter.
                _navigationCommand = new WrappedButtonCommand<IButtonCommand>(
                    command,
                    executeOverride: obj =>
                    {
                        TrackData.TrackAutoAccGraphLinkClicked();
                        command.Execute(obj);
                    });
            }
        }

        public override ICommand Command => _navigationCommand;

        /// <summary>
        /// Comparing with true turns a null feature or a null command into false instead of
        /// throwing.
        /// </summary>
        public override bool IsAvailable => base.IsAvailable && _feature?.IsEnabled.Position == true && _navigationCommand?.IsAvailable == true;

        public override string ToolTip
        {
            get
            {
                // The translated state text is inserted into the indicator tooltip template using
                // the current culture.
                return _feature == null ? null :
                    string.Format(System.Globalization.CultureInfo.CurrentCulture, UITranslator.GetString(ProFitStringKeys.FittingGraph_IndicatorToolTip), GetTranslatedStateString(_feature.State));
            }
        }

        public override string AutomationId => "FittingGraph_AutoAccIndicator";

        #region Presenter

        protected override void SetActive()
        {
            base.SetActive();

            // The null-conditional stops the lookup when no virtual hearing aid is attached, so
            // the lookup result is also null in that case.
            _feature = FittingInstrument.VirtualHearingAid?.GetComponent<IGainAcclimationFeature>().AutomaticGainAcclimation;

            if (_feature != null)
            {
                // Both position events go to one handler, so enabling, disabling, pausing or
                // resuming all refresh the availability and tooltip.
                _feature.IsEnabled.PositionChanged += Feature_StateChanged;
                _feature.IsPaused.PositionChanged += Feature_StateChanged;
                // These are raised again because bindings may have read them before the feature
                // was known.
                OnPropertyChanged(nameof(IsAvailable));
                OnPropertyChanged(nameof(ToolTip));
            }
        }

        protected override void SetInactive()
        {
            base.SetInactive();
            if (_feature != null)
            {
                _feature.IsEnabled.PositionChanged -= Feature_StateChanged;
                _feature.IsPaused.PositionChanged -= Feature_StateChanged;
            }
        }

        private void Feature_StateChanged(object sender, EventArgs e)
        {
            OnPropertyChanged(nameof(IsAvailable));
            OnPropertyChanged(nameof(ToolTip));
        }
        #endregion

        /// <summary>
        /// Complete maps to the fading-out card text, Paused to paused, Off to discontinued and
        /// Running to active; null and any other state give an empty string.
        /// </summary>
        private string GetTranslatedStateString(AutomaticGainAcclimationState? state)
        {
            if (state == null)
            {
                return string.Empty;
            }

            switch (state)
            {
                case AutomaticGainAcclimationState.Complete:
                    return UITranslator.GetString(ProFitStringKeys.ExperienceManager_FadingOutCardState);
                case AutomaticGainAcclimationState.Paused:
                    return UITranslator.GetString(ProFitStringKeys.ExperienceManager_PausedCardState);
                case AutomaticGainAcclimationState.Off:
                    return UITranslator.GetString(ProFitStringKeys.ExperienceManager_DiscontinuedCardState);
                case AutomaticGainAcclimationState.Running:
                    return UITranslator.GetString(ProFitStringKeys.ExperienceManager_ActiveCardState);
                default:
                    return string.Empty;
            }
        }
    }
}
