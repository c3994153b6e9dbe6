using System;
using System.Windows.Input;
using Zenrovio.Shared.Framework.MVVM;

namespace ProFit.OfficeSystem.PatientBase.Ui
{
    /// <summary>
    /// Asks technical support's key before the support account may go on. How a support key is
    /// made and checked is a secret that no file holds: the check refuses every key.
    /// </summary>
    public class TechSupportKeyValidationViewModel : PatientBaseViewModelBase
    {
        private string _supportKey;

        public TechSupportKeyValidationViewModel()
        {
            ValidateCommand = new DelegateCommand(ExecuteValidate);
            CancelCommand = new DelegateCommand(ExecuteCancel);
        }

        public ICommand ValidateCommand { get; }

        public ICommand CancelCommand { get; }

        public string SupportKey
        {
            get { return _supportKey; }
            set { SetProperty(ref _supportKey, value, nameof(SupportKey)); }
        }

        private void ExecuteValidate(object parameter)
        {
            ValidateSupportKey(SupportKey);
        }

        private static void ValidateSupportKey(string supportKey)
        {
            throw new NotSupportedException("The technical support key check is not available.");
        }

        private void ExecuteCancel(object parameter)
        {
            Dialog.Close();
        }
    }
}
