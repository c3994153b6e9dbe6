/*
 * Navigation button that opens the hearing loss simulator through the app controller. Its caption
 * and tooltip come from translated strings, and its active state follows the counseling tools
 * view.
 */
using ProFit.Application.MVC;
using ProFitStringEnums;
using ProFit.Resources.GlobalResources;
using ProFit.Framework.Components;
using ProFit.DataTracking;

namespace ProFit.Application.Main.Commands.Navigation
{
    internal class NavigateToHearingLossSimulatorCommand : ViewNavigationCommandBase
    {
        public override string Caption => UITranslator.GetString(ProFitStringKeys.MainMenu_LossSimulator); // Title Bar String

        public override string ToolTip => UITranslator.GetString(ProFitStringKeys.MainMenu_LossSimulator_Popup);

        /// <summary>
        /// Active whenever the current view is of type CounselingTools, so the button is
        /// highlighted for every view of that type, not just one reached through this command.
        /// </summary>
        public override bool IsActiveView => AppController.Instance.ActiveView.IsViewType(CounselingToolsViewType.CounselingTools);

        protected override void Navigate()
        {
            AppController.Instance.NavigateToHearingLossSimulator();
        }
    }
}
