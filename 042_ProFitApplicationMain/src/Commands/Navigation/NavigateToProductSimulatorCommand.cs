/*
 * Navigation button for the product simulator, which opens the hearing aid selection view through
 * the app controller. Caption and tooltip are translated strings.
 */
using ProFit.Application.MVC;
using ProFitStringEnums;
using ProFit.Resources.GlobalResources;
using ProFit.Framework.Components;
using ProFit.DataTracking;

namespace ProFit.Application.Main.Commands.Navigation
{
    internal class NavigateToProductSimulatorCommand : ViewNavigationCommandBase
    {
        public override string Caption => UITranslator.GetString(ProFitStringKeys.MainMenu_ProductSimulator);  // Title Bar String

        public override string ToolTip => UITranslator.GetString(ProFitStringKeys.MainMenu_ProductSimulator_Popup);

        /// <summary>
        /// Counts as active for either selection view type, although navigating always targets
        /// HearingAidSelection. So the button also shows as active while BookStyleSelection is
        /// open.
        /// </summary>
        public override bool IsActiveView => AppController.Instance.ActiveView.IsViewType(SelectionViewType.HearingAidSelection) || AppController.Instance.ActiveView.IsViewType(SelectionViewType.BookStyleSelection);

        protected override void Navigate()
        {
            AppController.Instance.NavigateToSelection(SelectionViewType.HearingAidSelection);
        }
    }
}
