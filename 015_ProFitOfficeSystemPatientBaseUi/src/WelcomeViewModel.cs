/*
 * Backs the welcome dialog: creating it switches the shared sync status into demo mode, OK clears
 * that mode and closes, and IsNewDatabase is exposed for the view to bind to.
 */
using System.Windows.Input;
using Zenrovio.Shared.Framework.MVVM;

namespace ProFit.OfficeSystem.PatientBase.Ui
{
    public class WelcomeViewModel : PatientBaseViewModelBase
    {
        public bool IsNewDatabase { get; }

        public ICommand OkCommand { get; }
        
        public WelcomeViewModel(bool isNewDatabase)
        {
            IsNewDatabase = isNewDatabase;
            OkCommand = new DelegateCommand(ExecuteOk);
            // The flag is on the shared SyncStatusViewModel instance, so it applies outside this
            // dialog while the welcome screen is up.
            SyncStatusViewModel.Instance.IsDemo = true;
        }

        private void ExecuteOk(object parameter)
        {
            SyncStatusViewModel.Instance.IsDemo = false;
            Dialog.Close();
        }

    }
}
