/*
 * Menu command, gated by the Help feature, that shows help for the main view and reports Menu as
 * the access method.
 */
namespace ProFit.Application.Main.Commands.Menu
{
    using Framework.Components;
    using ProFitStringEnums;
    using FittingLogicCore;
    using Resources.GlobalResources;

    internal class NavigateToHelpCommand : UIConfigurationFeatureCommandBase
    {
        public NavigateToHelpCommand(UIActionCategory uiActionCategory) 
            : base(uiActionCategory, UIConfigurationFeature.Help)
        { 
            // Registers NavigateAway as a blocking category with the base class, as the cables
            // command also does.
            AddBlockingCategory(UIActionCategory.NavigateAway);
        }

        public override string Caption => UITranslator.GetString(ProFitStringKeys.Help);

        public override void Execute(object param)
        {
            ProFitHelp.DisplayHelp(ProFitController.Instance.View, HelpAccessMethod.Menu);
        }
    }
}
