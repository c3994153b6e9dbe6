/*
 * Menu command, gated by the ProFitAiAssistant feature, that records a launch event. It then lets
 * the web command base navigate to the address GetRedirectUrl builds from the
 * ProFitAiAssistant.aspx page name.
 */
namespace ProFit.Application.Main.Commands.Menu
{
    using Framework.Components;
    using ProFitStringEnums;
    using Resources.GlobalResources;
    using DataTracking;

    internal class NavigateToGenAIProFitAssistantCommand : NavigateToWebCommandBase
    {
        public NavigateToGenAIProFitAssistantCommand(UIActionCategory uiActionCategory) 
            : base(uiActionCategory, UIConfigurationFeature.ProFitAiAssistant) { }

        public override string Caption => UITranslator.GetString(ProFitStringKeys.ProFitAiAssistant);

        protected override string Url => GetRedirectUrl("ProFitAiAssistant.aspx");

        public override void Execute(object parameter)
        {
            // Tracking happens before base.Execute, so the launch is recorded even if navigation
            // throws.
            TrackData.GenAIProFitAssistantLaunched();
            base.Execute(parameter);
        }
    }
}
