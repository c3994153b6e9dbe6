/*
 * Backs the agreement dialog. OK sets Signed and closes, while Cancel closes with Signed left
 * false, so the caller reads Signed after the dialog closes to learn whether the user accepted.
 */
using Zenrovio.Shared.Framework.MVVM;
using System.Windows.Input;

namespace ProFit.OfficeSystem.PatientBase.Ui
{
    public class UserAgreementViewModel : PatientBaseViewModelBase
    {
        public UserAgreementViewModel()
        {
            OkCommand = new DelegateCommand(ExecuteOk);
            CancelCommand = new DelegateCommand(ExecuteCancel);
            Signed = false;
        }

        public ICommand OkCommand
        {
            get;
            private set;
        }

        public ICommand CancelCommand
        {
            get;
            private set;
        }

        public void ExecuteOk(object parameter)
        {
            // Set before Close so Signed is already true when the caller checks it after the
            // close.
            Signed = true;
            Dialog.Close();
        }

        public void ExecuteCancel(object parameter)
        {
            Dialog.Close();
        }

        public bool Signed
        {
            get;
            private set;
        }
    }
}
