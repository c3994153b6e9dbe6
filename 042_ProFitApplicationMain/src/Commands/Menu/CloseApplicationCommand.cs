using ProFit.Framework.Components;
using ProFitStringEnums;

namespace ProFit.Application.Main.Commands.Menu
{
    /// <summary>
    /// Menu command that closes the main window, which shuts the application down through its
    /// usual exit (session save prompts included).
    /// </summary>
    internal class CloseApplicationCommand : ButtonCommandBase
    {
        public CloseApplicationCommand()
            : base(UIActionCategory.CloseApplication)
        {
        }

        public override string Caption => UITranslator.GetString(ProFitStringKeys.File_Menu_Close_Button);

        public override void Execute(object parameter)
        {
            ProFitController.Instance.View.CloseParentWindow();
        }
    }
}
