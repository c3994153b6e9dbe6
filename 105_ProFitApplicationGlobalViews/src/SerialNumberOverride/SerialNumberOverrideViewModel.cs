/*
 * Backs the override-code view with the entered code, the Begin and Cancel commands, the Failed
 * and Succeeded flags, and translated texts. Begin decodes the code through
 * SerialNumberOverrideDecryptor. On a result it registers one or two serial numbers with
 * CatalogService.Default, clears the code and reports success to TrackData; otherwise it flags
 * failure. Begin is enabled by IsValid, a plain property that the view sets from the code length,
 * so whoever changes it also calls FireCanExecuteChanged.
 */
using ProFit.DataTracking;
using ProFit.Framework.Communications.CatalogOverride;
using ProFit.Framework.Components;
using Zenrovio.Shared.Framework.MVVM;
using System;
using System.Globalization;
using System.Text;
using System.Windows.Input;

namespace ProFit.Application.GlobalViews.SerialNumberOverride
{
    public class SerialNumberOverrideViewModel : PropertyChangedViewModel
    {
        private string _serialNumber = string.Empty;
        private ICommand _BeginCommand;
        private ICommand _CancelCommand;
        /// <summary>
        /// Translated once when the instance is created; the setter can replace it later.
        /// </summary>
        private string _CancelCommandText = UITranslator.GetString(ProFitStringEnums.ProFitStringKeys.BUTTON_Cancel);

        /// <summary>
        /// Raised by ExecuteCancel with empty arguments; nothing happens when no handler is
        /// attached.
        /// </summary>
        public EventHandler CancelCommandExecuted;

        private string _serialNumberOverrideCode = string.Empty;
        private bool _failed;
        private bool _succeeded;

        public ICommand BeginCommand
        {
            // Created on first read and reused afterwards, so the view's cast to DelegateCommand
            // reaches the same instance whose availability CanExecuteBegin decides.
            get { return _BeginCommand ?? (_BeginCommand = new DelegateCommand(ExecuteBegin, CanExecuteBegin)); }
        }

        public ICommand CancelCommand
        {
            get { return _CancelCommand ?? (_CancelCommand = new DelegateCommand(ExecuteCancel)); }
        }
        public bool Failed
        {
            get { return _failed; }
            set { SetProperty(ref _failed, value, "Failed"); }
        }

        public bool Succeeded
        {
            get { return _succeeded; }
            set { SetProperty(ref _succeeded, value, "Succeeded"); }
        }

        private void ExecuteBegin(object parameter)
        {
            Tuple<string, string> decryptedSerialNumbers = SerialNumberOverrideDecryptor.GetSerialNumber(SerialNumberOverrideCode);
            // Both values being empty is the only failure case. Begin stays disabled until the
            // view sets IsValid again on the next edit.
            if (string.IsNullOrEmpty(decryptedSerialNumbers.Item1) && string.IsNullOrEmpty(decryptedSerialNumbers.Item2))
            {
                IsValid = false;
                ((DelegateCommand)BeginCommand).FireCanExecuteChanged();
                Succeeded = false;
                Failed = true;
                TrackData.TrackSerialNumberOverrideCodeEntered(false);
                return;
            }

            // Only the first serial number is kept here, and SuccessStatusMessage shows it.
            _serialNumber = decryptedSerialNumbers.Item1;

            CatalogService.Default.AddSerialNumberOverride(_serialNumber);

            // The second serial number is registered only when the reply supplied one.
            if (!string.IsNullOrEmpty(decryptedSerialNumbers.Item2))
            {
                CatalogService.Default.AddSerialNumberOverride(decryptedSerialNumbers.Item2);
            }

            SerialNumberOverrideCode = string.Empty;
            OnPropertyChanged("SerialNumberOverrideCode");
            // SuccessStatusMessage is computed from _serialNumber, which changed without a
            // property setter, so its change is announced by hand.
            OnPropertyChanged("SuccessStatusMessage");
            TrackData.TrackSerialNumberOverrideCodeEntered(true);

            Failed = false;
            Succeeded = true;
        }

        private bool CanExecuteBegin(object obj)
        {
            return IsValid;
        }

        /// <summary>
        /// Raises no change notification; CanExecuteBegin reads it whenever the command is queried.
        /// </summary>
        public bool IsValid { get; set; }

        private void ExecuteCancel(object parameter)
        {
            if (CancelCommandExecuted != null)
            {
                CancelCommandExecuted(this, EventArgs.Empty);
            }
        }

        public string CancelCommandText
        {
            get
            {
                return _CancelCommandText;
            }
            set
            {
                SetProperty(ref _CancelCommandText, value, "CancelCommandText");
            }
        }

        public string BeginCommandText
        {
            get
            {
                return UITranslator.GetString(ProFitStringEnums.ProFitStringKeys.BUTTON_Begin);
            }
        }

        public string SerialNumberOverrideCode
        {
            get { return _serialNumberOverrideCode; }
            set { SetProperty(ref _serialNumberOverrideCode, value, "SerialNumberOverrideCode"); }
        }

        public string FailStatusMessage
        {
            get { return UITranslator.GetString(ProFitStringEnums.ProFitStringKeys.OPTIONS_Serialnumber_Override_Invalid); }
        }

        public string SuccessStatusMessage
        {
            get { return string.Format(CultureInfo.CurrentCulture, UITranslator.GetString(ProFitStringEnums.ProFitStringKeys.OPTIONS_SERIAL_NUMBER_Override_Success), _serialNumber); }
        }
    }
}
