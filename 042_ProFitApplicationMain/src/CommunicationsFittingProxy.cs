/*
 * Shows the programmer selection dialog with its fade animation turned off. The application cursor
 * state is saved before the dialog opens and restored after it closes, even if the dialog throws.
 * It also reports whether the application controller is in a fitting session.
 */
using ProFit.Application.GlobalViews.Toast;
using ProFit.Application.Main.Dialogs;
using ProFit.Application.MVC;

namespace ProFit.Application.Main
{
    public class CommunicationsFittingProxy : ICommunicationsFittingProxy
    {
        /// <summary>
        /// Method used to show the programmer selection dialog. It will also
        /// save and restore the cursor state.
        /// </summary>
        public void ShowProgrammerSelectionDialog(bool localOnly)
        {
            // Stays null if constructing the dialog throws, so the finally block restores only a
            // cursor state that was actually saved.
            object cursorState = null;

            try
            {
                var programmerSelectionDialog = new ProgrammerSelectionDialog();
                cursorState = Zenrovio.Shared.Controls.WPF.ApplicationCursorManager.SaveCursorState();
                programmerSelectionDialog.SupportsFadeAnimation = false;
                programmerSelectionDialog.ShowDialog();
            }
            finally
            {
                if (cursorState != null)
                {
                    Zenrovio.Shared.Controls.WPF.ApplicationCursorManager.RestoreSavedCursorState(cursorState);
                }
            }

        }

        public bool IsInFittingSession => AppController.Instance.IsInFittingSession;
    }
}
