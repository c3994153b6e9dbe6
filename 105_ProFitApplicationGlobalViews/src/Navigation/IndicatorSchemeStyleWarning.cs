/*
 * Builds a warning whose body is the given text and adds the navigation command for the Indicators
 * view to its commands. The header is a translated string looked up on each read.
 */
using ProFit.Application.MVC;
using ProFit.Framework.Components;
using ProFitStringEnums;
using Zenrovio.Shared.Framework.MVVM;

namespace ProFit.Application.GlobalViews.Navigation
{
    public class IndicatorSchemeStyleWarning: WarningBase
    {
        public IndicatorSchemeStyleWarning(string content, NavViewModel navViewModel)
            : base(null)
        {
            Content = content;
            // The cast throws InvalidCastException if the returned command does not implement
            // IButtonCommand.
            this.Commands.Add(
                (IButtonCommand)navViewModel.GetNavigationCommand(FittingViewId.Indicators));
        }

        public override string Header
        {
            get
            {
                return UITranslator.GetString(ProFitStringKeys.GV_NavViewModel_WarningHeader_NorriVioDevice);
            }
        }
    }
}
