using ProFit.Application.MVC;
using ProFit.Framework.Components;
using ProFitStringEnums;

namespace ProFit.Application.Main.Commands.Menu
{
    /// <summary>
    /// Menu command that ends the current session (with its save prompts) and shows the stored
    /// sessions of the patient, from which one is opened.
    /// </summary>
    internal class OpenSessionCommand : ButtonCommandBase
    {
        public OpenSessionCommand(UIActionCategory uiActionCategory)
            : base(uiActionCategory)
        {
        }

        public override string Caption => UITranslator.GetString(ProFitStringKeys.ToolbarButton_OpenSessionCaption);

        public override string ToolTip => UITranslator.GetString(ProFitStringKeys.ToolbarButton_OpenSessionTooltip);

        public override void Execute(object parameter)
        {
            // A cancelled exit leaves the current session and view as they are.
            AppController.Instance.NavigateToRetrieveSession();
        }
    }
}
