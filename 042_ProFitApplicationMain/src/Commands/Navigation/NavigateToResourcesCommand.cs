/*
 * Web link command for the resources page, gated by the UIResourcesAccess configuration feature.
 * Its URL comes from the base class's redirect helper for ProFitResources.aspx.
 */
using System.Windows;
using ProFitStringEnums;
using ProFit.Resources.GlobalResources;
using ProFit.Framework.Components;
using ProFit.DataTracking;

namespace ProFit.Application.Main.Commands.Navigation
{
    internal class NavigateToResourcesCommand : NavigateToWebCommandBase
    {
        public NavigateToResourcesCommand()
            : base(UIActionCategory.None, UIConfigurationFeature.UIResourcesAccess)
        { }

        public override string Caption => UITranslator.GetString(ProFitStringKeys.ResourcesManu);

        protected override string ConnectedToolTip => UITranslator.GetString(ProFitStringKeys.ResourcesToolTip);

        protected override string Url => GetRedirectUrl("ProFitResources.aspx");

        public override void Execute(object parameter)
        {
            // Tracking runs before the base Execute, so the launch is recorded before the base
            // class handles the link.
            TrackData.ResourcesLaunched();  // tell DataTracking log
            base.Execute(parameter);
        }
    }
}
