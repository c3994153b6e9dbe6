/*
 * Button that is always enabled and opens the apply-settings dialog. It first saves the session
 * through the app controller, and a CancelException from saving or from the dialog ends the
 * command quietly.
 */
using ProFit.Application.MVC;
using ProFitStringEnums;
using ProFit.Framework.Components;
using ProFit.Resources.GlobalResources;
using Zenrovio.Shared.Controls.WPF;

namespace ProFit.Application.Main.Commands
{
    internal class OpenApplySettingsCommand : ButtonCommandBase
    {
        public OpenApplySettingsCommand()
            : base(UIActionCategory.AllwaysEnabled)
        { }

        public override string Caption => UITranslator.GetString(ProFitStringKeys.FittingMainMenu_ApplySettings);

        public override void Execute(object parameter)
        {
            try
            {
                // Saving comes first, so a CancelException thrown while saving skips the dialog
                // entirely.
                AppController.Instance.SaveOnExitingSession();
                AppController.Instance.GeneralDialogService.ShowApplySettingsDialog();
            }
            catch (CancelException) { }
        }
    }
}
