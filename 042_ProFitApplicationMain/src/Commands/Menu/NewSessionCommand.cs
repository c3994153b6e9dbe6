using ProFit.Application.MVC;
using ProFit.Framework.Components;
using ProFitStringEnums;

namespace ProFit.Application.Main.Commands.Menu
{
    /// <summary>
    /// Menu command that ends the current session (with its save prompts) and returns to the
    /// welcome screen, where a new session starts.
    /// </summary>
    internal class NewSessionCommand : ButtonCommandBase
    {
        public NewSessionCommand(UIActionCategory uiActionCategory)
            : base(uiActionCategory)
        {
        }

        public override string Caption => UITranslator.GetString(ProFitStringKeys.Menu_File_New);

        public override void Execute(object parameter)
        {
            // A cancelled exit leaves the current session and view as they are.
            AppController.Instance.NavigateToWelcome();
        }
    }
}
