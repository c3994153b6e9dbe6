/*
 * Navigation button for the retrieve-session view, which the app controller opens. The button is
 * offered only when the app isn't a standalone launch or when saving is possible.
 */
using ProFit.Application.MVC;
using ProFitStringEnums;
using ProFit.OfficeSystem;
using System;
using ProFit.Resources.GlobalResources;
using ProFit.Framework.Components;
using ProFit.DataTracking;

namespace ProFit.Application.Main.Commands.Navigation
{
    internal class NavigateToRetrieveSessionCommand : ViewNavigationCommandBase
    {
        public override string Caption => UITranslator.GetString(ProFitStringKeys.RetrieveSession); // Title Bar String

        public override string ToolTip => UITranslator.GetString(ProFitStringKeys.RetrieveSession_MainMenu);

        /// <summary>
        /// Unavailable only when launched standalone and CanSave is false. Every other combination
        /// makes the command available.
        /// </summary>
        public override bool IsAvailable => (!OfficeSystemRoot.Instance.IsLaunchedAsStandalone || OfficeSystemRoot.Instance.CanSave);

        public override bool IsActiveView => AppController.Instance.ActiveView.IsViewType(RetrieveSessionViewType.RetrieveSession);

        protected override void Navigate()
        {
            AppController.Instance.NavigateToRetrieveSession();
        }
    }
}
