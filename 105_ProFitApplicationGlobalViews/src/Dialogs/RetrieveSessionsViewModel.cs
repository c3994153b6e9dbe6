/*
 * Dialog view model for retrieving a session: it loads sessions through the inherited
 * UpdateSessions when built, and OK, enabled only while a session is selected, closes the dialog.
 */
using Zenrovio.Shared.Framework.MVVM;
using ProFit.Application.GlobalViews.Toast;
using ProFit.Application.GlobalViews.Toast.ViewModels;
using ProFit.Controls.General.WPF;


namespace ProFit.Application.GlobalViews.Dialogs
{
    public class RetrieveSessionsViewModel : ShowSessionsViewModel
    {
        private readonly IWPFDialog _wpfDialog;

        public RetrieveSessionsViewModel(IWPFDialog dialog)
        {
            this._wpfDialog = dialog;

            OkCommand = new DelegateCommand(this.ExecuteOK, _ => { return SelectedSession != null; });

            this.UpdateSessions();
        }

        private void ExecuteOK(object parameter)
        {
            _wpfDialog?.PerformClose();
        }
    }
}
