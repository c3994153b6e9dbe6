using Zenrovio.Shared.Framework.MVVM;
using Zenrovio.Shared.Framework;
using System.Configuration;
using System.Linq;
using System.Windows.Input;
using System;
using System.Globalization;
using System.ServiceProcess;
using ProFit.Controls.CustomMessageCore;
using ProFit.OfficeSystem.PatientBase.Data;
using ProFit.Framework.Components;
using ProFit.OfficeSystem.PatientBase.Data.Common;
using ProFitStringEnums;
using Shared.Framework.MVVM;

namespace ProFit.OfficeSystem.PatientBase.Ui
{
    /// <summary>
    /// View model for the 'Connect to the Cloud' prompt dialog.
    /// </summary>
    public class ConnectToCloudViewModel : PatientBaseViewModelBase
    {
        #region private members

        private readonly SqlDatabaseManager _sqlDbManager;
        private readonly LoginViewModel _parentViewModel;
        private bool _showInformationPopup;

        #endregion private members

        #region constructor

        /// <summary>
        /// parentViewModel must not be null, since its LoginData is read here and KeyValidationData
        /// is written on success.
        /// </summary>
        public ConnectToCloudViewModel(LoginViewModel parentViewModel)
        {
            OkCommand = new DelegateCommand(ExecuteOk);
            CancelCommand = new DelegateCommand(ExecuteCancel);
            ShowInformationCommand = new DelegateCommand(ExecuteShowInformation);
            IsMachineKeyValid = true;
            _parentViewModel = parentViewModel;
            // The checkbox state is the inverse of the stored ShowCloudDialog flag and is written
            // back on both OK and Cancel.
            IsConnectToCloudDialogDisabled = !parentViewModel.LoginData.ShowCloudDialog;
            _sqlDbManager = new SqlDatabaseManager();
        }

        #endregion

        #region Properties and Commands

        /// <summary>
        /// Used to determine if the operation completed as expected.
        /// </summary>
        public bool Result { get; private set; }

        /// <summary>
        /// Determines is the entered machine key is valid.
        /// </summary>
        public bool IsMachineKeyValid { get; set; }

        /// <summary>
        /// Machine key string
        /// </summary>
        public string MachineKey { get; set; }

        /// <summary>
        /// Command for the OK button
        /// </summary>
        public ICommand OkCommand { get; private set; }

        /// <summary>
        /// Command for the Cancel button
        /// </summary>
        public ICommand CancelCommand { get; private set; }

        /// <summary>
        /// Command for the information popup
        /// </summary>
        public ICommand ShowInformationCommand { get; private set; }


        /// <summary>
        /// Website address string
        /// </summary>
        public static string WebAddress
        {
            // Any configuration read failure yields an empty address instead of throwing from the
            // static binding.
            get
            {
                try
                {
                    return ConfigurationManager.AppSettings["PatientBaseWebsite"];
                }
                catch (Exception)
                {
                    return String.Empty;
                }
            }
        }

        /// <summary>
        /// The results data from taking the machine key
        /// </summary>
        public KeyValidationResult KeyValidationResult { get; private set; }

        /// <summary>
        /// True if 'Connect to the Cloud' dialog is disabled
        /// </summary>
        public bool IsConnectToCloudDialogDisabled { get;  set; }

        /// <summary>
        /// True if [show information popup].
        /// Determines whether the information popup is visible to the user or not.
        /// Shows additional information about the data that will be uploaded
        /// </summary>
        public bool ShowInformationPopup
        {
            get { return _showInformationPopup; }
            set
            {
                SetProperty(ref _showInformationPopup, value, "ShowInformationPopup");
            }
        }

        /// <summary>
        /// Returns the first part of localized text page that the website link needs to be below.
        /// </summary>
        public string MessagePart1
        {
            // The localized message holds a "{0}" marker where the link goes; the text before the
            // first marker is part 1. Without a marker both parts return the whole message.
            get
            {
                string msg = PatientBaseTranslator.GetString(ProFitPatientBaseStringKeys.ConnectToCloudMachineKeyMessage);

                return msg.Split(new string[] { "{0}" }, StringSplitOptions.None).FirstOrDefault();
            }
        }

        /// <summary>
        /// Returns the second part of the localized text page that the website link needs to be below.
        /// </summary>
        public string MessagePart2
        {
            // Part 2 is the text after the last marker, so the link run sits between the two
            // parts.
            get
            {
                string msg = PatientBaseTranslator.GetString(ProFitPatientBaseStringKeys.ConnectToCloudMachineKeyMessage);

                return msg.Split(new string[] { "{0}" }, StringSplitOptions.None).LastOrDefault();
            }
        }

        /// <summary>
        /// This dialog is shown as a modal
        /// </summary>
        public Boolean IsDialog { get { return true; } }

        #endregion

        #region command functions
        /// <summary>
        /// Executes the OK button. Sets Result to true and closes the dialog.
        /// </summary>
        /// <param name="parameter">the parameter is of no interest</param>
        private void ExecuteOk(object parameter)
        {
            // Sync Client Service must be running in order to proceed
            if (SyncServiceHelper.CheckSyncServiceClientStatus() == ServiceControllerStatus.Running)
            {
                // Reset first so a failure from an earlier attempt does not persist into this one.
                IsMachineKeyValid = true;

                if (!string.IsNullOrEmpty(MachineKey))
                {
                    try
                    {
                        // An exception here leaves KeyValidationResult holding the value from any
                        // earlier attempt, which is then examined below.
                        KeyValidationResult = _sqlDbManager.ValidateMachineKey(MachineKey);
                    }
                    catch (Exception e)
                    {
                        BasicLogManager.GetLogger(GetType()).Warn(string.Format(CultureInfo.InvariantCulture, "PatientBase -  exception occurred during machine key validation, exception={0}", e), null);
                        IsMachineKeyValid = false;
                    }

                    if (KeyValidationResult != null)
                    {
                        // Check for version mismatch.  If true, display message to upgrade and close dialog. 
                        if (KeyValidationResult.DatabaseVersionMismatch)
                        {
                            // A version mismatch closes the dialog through the cancel path, so
                            // Result is false and the workflow does not start.
                            SimpleCustomWpfMessageBox.Show(
                              PatientBaseTranslator.GetString(ProFitPatientBaseStringKeys.ConnectToCloudDatabaseVersionMismatchMessage),
                              PatientBaseTranslator.GetString(ProFitPatientBaseStringKeys.ConnectToCloudDatabaseVersionMismatchHeader),
                              Shared.Framework.MVVM.MessageBoxButtons.OK,
                              CustomMessageBoxIcon.Warning,
                              string.Empty,
                              Dialog); 
                            ExecuteCancel(null);
                        }
                        // Key is valid, start connect process
                        else if ((KeyValidationResult.KeyValidation != null) && (KeyValidationResult.KeyValidation.Result == Zenrovio.PatientBase.Sync.Service.Interface.ValidationResult.Valid))
                        {
                            // The validation data is handed to the parent before closing, since
                            // the workflow is built from it once Result is true.
                            _parentViewModel.KeyValidationData = KeyValidationResult.KeyValidation.Data;
                            new SqlPatientBaseDataProvider().SetShowCloudDialog(!IsConnectToCloudDialogDisabled);

                            Result = true;
                            Dialog?.Close();
                        }
                        else
                        {
                            // There was an issue with the validation, probably caused by being offline.
                            // Display validation failure message.
                            IsMachineKeyValid = false;
                        }
                    }
                    else
                    {
                        // The return value was null.
                        IsMachineKeyValid = false;
                    }
                }
                else
                {
                    IsMachineKeyValid = false;
                }

                // A single invalid-key message covers an empty key, a thrown validation, a null
                // result and a non-valid outcome.
                if (!IsMachineKeyValid)
                {
                    SimpleCustomWpfMessageBox.Show(
                        PatientBaseTranslator.GetString(ProFitPatientBaseStringKeys.ConnectToCloudMachineKeyInvalidMessage),
                        string.Empty,
                        Shared.Framework.MVVM.MessageBoxButtons.OK,
                        CustomMessageBoxIcon.Warning,
                        string.Empty,
                        Dialog);
                }
            }
        }

        /// <summary>
        /// Executes the Cancel button. Sets Result to false and closes the dialog.
        /// </summary>
        /// <param name="parameter">the parameter is of no interest</param>
        private void ExecuteCancel(object parameter)
        {
            // Cancel also persists the show-dialog preference, so unticking it takes effect even
            // without connecting.
            Dialog?.Close();
            Result = false;
            new SqlPatientBaseDataProvider().SetShowCloudDialog(!IsConnectToCloudDialogDisabled);
        }

        /// <summary>
        /// Executes the ShowInformationPopup button. Shows additional information about the data that will be uploaded
        /// </summary>
        /// <param name="parameter">the parameter is of no interest</param>
        private void ExecuteShowInformation(object parameter)
        {
            ShowInformationPopup = true;
        }

        #endregion
    }
}
