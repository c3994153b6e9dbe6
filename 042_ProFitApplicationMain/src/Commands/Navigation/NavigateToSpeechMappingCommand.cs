using ProFit.Framework.Components;
using ProFitStringEnums;
using ProFit.Application.MVC;

namespace ProFit.Application.Main.Commands.Navigation
{
    /// <summary>
    /// Command to navigate to the Speech Mapping tool
    /// </summary>
    internal class NavigateToSpeechMappingCommand : FittingViewNavigationCommandBase
    {
        /// <summary>
        /// Default constructor.
        /// </summary>
        public NavigateToSpeechMappingCommand()
            : base(FittingViewId.SpeechMapping, FittingFeatures.SpeechMapping)
        {
        }

        /// <summary>
        /// The type of view corresponding to this command.
        /// </summary>
        public override ProFit.Application.MVC.FittingViewType ViewType => ProFit.Application.MVC.FittingViewType.SpeechMapping;

        /// <summary>
        /// The caption to display.
        /// </summary>
        public override string Caption => UITranslator.GetString(ProFitStringKeys.SpeechMapping);
    }
}
