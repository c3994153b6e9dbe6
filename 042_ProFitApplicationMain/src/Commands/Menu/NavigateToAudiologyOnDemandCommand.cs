/*
 * Menu command that opens the On Demand web address taken from user preferences. It is hidden when
 * that address is the DO_NOT_DISPLAY sentinel, and it records a tracking event before the base
 * class navigates.
 */
namespace ProFit.Application.Main.Commands.Menu
{
    using Framework.Components;
    using ProFitStringEnums;
    using Framework.Preferences.UserPreferencesLogicCore;
    using Resources.GlobalResources;
    using DataTracking;

    internal class NavigateToAudiologyOnDemandCommand : NavigateToWebCommandBase
    {
        public NavigateToAudiologyOnDemandCommand(UIActionCategory uiActionCategory) 
            : base(uiActionCategory, UIConfigurationFeature.OnDemand) { }

        public override string Caption => UITranslator.GetString(ProFitStringKeys.AudiologyOnDemand);

        protected override string ConnectedToolTip => UITranslator.GetString(ProFitStringKeys.OnlineModeTooltip);

        /// <summary>
        /// Both conditions must hold. The sentinel comparison is an exact string match against the
        /// value Url returns, and Url builds a new preferences facade on each read.
        /// </summary>
        public override bool IsAvailable => base.IsAvailable && Url != "DO_NOT_DISPLAY";

        protected override string Url => new OnDemandUserPreferencesFacade().OnDemandUrl;

        public override void Execute(object parameter)
        {
            // The event is recorded before base.Execute, so it is counted even if the navigation
            // then throws.
            TrackData.AudiologyOnDemandLaunched();
            base.Execute(parameter);
        }
    }
}
