/*
 * Backs the dialog shown when the ProHear source cannot be opened. It supplies the configured
 * driver and help addresses, and a close command that shuts the hosting Dialog.
 */
using System;
using System.Configuration;
using System.Windows.Input;
using Zenrovio.Shared.Framework.MVVM;

namespace ProFit.OfficeSystem.PatientBase.Ui
{
    public class ProHearImportOpenErrorViewModel : PatientBaseViewModelBase
    {
        public ProHearImportOpenErrorViewModel()
        {
            HelpAddress = string.Empty;
            DriverAddress = string.Empty;

            CloseCommand = new DelegateCommand(ExecuteClose);

            // If reading the settings throws, both addresses stay empty. A missing key yields null
            // from AppSettings instead.
            try
            {
                DriverAddress = ConfigurationManager.AppSettings["PatientBaseProHearDriver"];
                HelpAddress = ConfigurationManager.AppSettings["PatientBaseHelp"];
            }
            catch (Exception)
            {
            }
        }

        public ICommand CloseCommand { get; private set; }
        public string DriverAddress { get; private set; }
        public string HelpAddress { get; private set; }
        private void ExecuteClose(object parameter)
        {
            Dialog.Close();
        }
    }
}
