/*
 * Backs the cloud setup complete dialog: it exposes the restart flag passed in at construction and
 * offers a single OK command that only closes the dialog without setting any result.
 */
using Zenrovio.Shared.Framework.MVVM;
using System.Windows.Input;

namespace ProFit.OfficeSystem.PatientBase.Ui
{
    public class CloudSetupCompleteViewModel : PatientBaseViewModelBase
    {
        #region constructor
        public CloudSetupCompleteViewModel(bool restartRequired)
        {
            OkCommand = new DelegateCommand(ExecuteOk);
            RestartRequired = restartRequired;
        }
        #endregion

        public ICommand OkCommand { get; private set; }
        public bool RestartRequired { get; set; }

        private void ExecuteOk(object parameter)
        {
            Dialog.Close();
        }
    }
}
