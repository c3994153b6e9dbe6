/*
 * Navigation button for the welcome view. It counts as active whenever the current view is of the
 * WelcomeView type, and running it asks the app controller to navigate to the welcome view.
 * Caption and tooltip come from the same translated popup string.
 */
using ProFit.Application.MVC;
using ProFitStringEnums;
using ProFit.Resources.GlobalResources;
using ProFit.Framework.Components;
using ProFit.DataTracking;

namespace ProFit.Application.Main.Commands.Navigation
{
    internal class NavigateToConnectCommand : ViewNavigationCommandBase
    {
        public override string Caption => UITranslator.GetString(ProFitStringKeys.MainMenu_Connect_Popup); // Title Bar String

        public override string ToolTip => UITranslator.GetString(ProFitStringKeys.MainMenu_Connect_Popup);

        public override bool IsActiveView => AppController.Instance.ActiveView.IsViewType(WelcomeViewType.WelcomeView);

        protected override void Navigate()
        {
            AppController.Instance.NavigateToWelcome();
        }
    }
}
