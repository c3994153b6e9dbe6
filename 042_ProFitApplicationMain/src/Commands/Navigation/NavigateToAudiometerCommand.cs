using ProFit.Application.MVC;
using ProFit.Framework.Components;
using ProFitStringEnums;

namespace ProFit.Application.Main.Commands.Navigation
{
    /// <summary>
    /// Command to navigate to the Audiometer window
    /// </summary>
    internal class NavigateToAudiometerCommand : FittingViewNavigationCommandBase
    {
        /// <summary>
        /// Default constructor.
        /// </summary>
        public NavigateToAudiometerCommand()
            : base(FittingViewId.Audiometer)
        {
        }

        /// <summary>
        /// The type of view corresponding to this command.
        /// </summary>
        public override ProFit.Application.MVC.FittingViewType ViewType => ProFit.Application.MVC.FittingViewType.Audiometer;

        /// <summary>
        /// The caption to display.
        /// </summary>
        public override string Caption => UITranslator.GetString(ProFitStringKeys.HearingTest);

        /// <summary>
        /// The tooltip to display
        /// </summary>
        public override string ToolTip => UITranslator.GetString(ProFitStringKeys.StatusBar_HearingTest_Tooltip);
    }
}
