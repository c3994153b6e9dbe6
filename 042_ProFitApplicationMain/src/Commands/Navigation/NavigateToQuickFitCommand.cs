/*
 * Fitting-view navigation button for quick fit. The base class receives the QuickFit view id with
 * no extra fitting features, and this class supplies the InitialFit view type along with the
 * translated caption and tooltip.
 */
using ProFit.Application.MVC;
using ProFitStringEnums;
using ProFit.Resources.GlobalResources;
using ProFit.Framework.Components;
using ProFit.DataTracking;

namespace ProFit.Application.Main.Commands.Navigation
{
    internal class NavigateToQuickFitCommand : FittingViewNavigationCommandBase
    {
        public NavigateToQuickFitCommand()
            : base(FittingViewId.QuickFit, FittingFeatures.None)
        { }

        public override FittingViewType ViewType => FittingViewType.InitialFit;

        public override string Caption => UITranslator.GetString(ProFitStringKeys.QuickFitMenuText);

        public override string ToolTip => UITranslator.GetString(ProFitStringKeys.MainMenu_QuickFit_Popup);
    }
}
