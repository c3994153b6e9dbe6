/*
 * Fitting-view navigation button for fine tuning. The base class receives the FineTuning view id
 * with no extra fitting features, and this class supplies the NormalFine view type plus the
 * translated caption and tooltip.
 */
using ProFit.Application.MVC;
using ProFitStringEnums;
using ProFit.Resources.GlobalResources;
using ProFit.Framework.Components;
using ProFit.DataTracking;

namespace ProFit.Application.Main.Commands.Navigation
{
    internal class NavigateToFineTuningCommand : FittingViewNavigationCommandBase
    {
        public NavigateToFineTuningCommand()
            : base(FittingViewId.FineTuning, FittingFeatures.None)
        {  }

        public override FittingViewType ViewType => FittingViewType.NormalFine;

        public override string Caption => UITranslator.GetString(ProFitStringKeys.FineTuning);

        public override string ToolTip => UITranslator.GetString(ProFitStringKeys.MainMenu_FineTuning_Popup);
    }
}
