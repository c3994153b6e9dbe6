/*
 * Backs the ProHear import prompt and passes the user's answer to the ProHearImportDataWorkflow
 * that created it. The state passed in selects what the view shows, and Yes is enabled unless the
 * data file cannot be located. Select lets the user browse to a folder. Yes and No both close this
 * dialog before handing control back to the workflow, which opens the next dialog or ends the
 * flow.
 */
using System;
using System.Configuration;
using System.IO;
using System.Windows.Input;
using Microsoft.Win32;
using ProFit.Controls.CustomMessageCore;
using ProFitStringEnums;
using Zenrovio.Shared.Framework.MVVM;
using Shared.Framework.MVVM;

namespace ProFit.OfficeSystem.PatientBase.Ui
{
    public class ProHearImportDataViewModel : PatientBaseViewModelBase
    {
        private readonly ProHearImportDataWorkflow _dataFlow;
        private ProHearImportState _currentState;


        public ICommand YesCommand { get; private set; }

        public ICommand NoCommand { get; private set; }



        public ProHearImportDataViewModel(ProHearImportDataWorkflow dataFlow, ProHearImportState currentState)
        {
            _dataFlow = dataFlow;
            CurrentState = currentState;

            SelectProHearDbLocationCommand = new DelegateCommand(ExecuteSelectProHearDbLocation);
            YesCommand = new DelegateCommand(ExecuteYes, CanExecuteYes);
            NoCommand = new DelegateCommand(ExecuteNo);

            // The empty default stays if reading the setting throws. A missing key yields null
            // from AppSettings rather than an exception.
            HelpAddress = string.Empty;
            try
            {
                HelpAddress = ConfigurationManager.AppSettings["PatientBaseHelp"];
            }
            catch (Exception)
            {
            }
        }

        private bool CanExecuteYes(object parameter)
        {
            // Reduces to "state is not CannotLocate, or the data file now exists." In CannotLocate
            // the button stays disabled until browsing finds starbase.dbc in the chosen folder.
            return CurrentState != ProHearImportState.CannotLocate || (CurrentState == ProHearImportState.CannotLocate && !_dataFlow.IsProHearDataPathInvalid());
        }

        private void ExecuteYes(object parameter)
        {
            // A marker file for the active database in the ProHear folder means this data was
            // imported before, so the user must confirm a second import.
            if (_dataFlow.IsCurrentDbAlreadyImported())
            {
                //Confirmation to reimport the data
                if (SimpleCustomWpfMessageBox.Show(
                        PatientBaseTranslator.GetString(ProFitPatientBaseStringKeys.PatientBase_AlreadyImportedProHearMessage),
                        PatientBaseTranslator.GetString(ProFitPatientBaseStringKeys.PatientBase_ProToolsImportDataOptions), 
                        MessageBoxButtons.YesNo,
                        CustomMessageBoxIcon.Question,
                        automationID: "ImportAgainDialog",
                        topMostDialogOwner: Dialog) != CustomMessageBoxResult.Yes)
                {
                    return; //user said no, we are already imported
                }

            }

            // Closed before the import starts, so this prompt is gone while the workflow shows its
            // error or progress dialog.
            Dialog?.Close();
            _dataFlow.InitiateImportData();
        }

        private void ExecuteNo(object parameter)
        {
            Dialog?.Close();
            _dataFlow.ExitProHearImportDataFlow();
        }


        public string HelpAddress { get; private set; }



        public ProHearImportState CurrentState
        {
            get =>  _currentState;
            set
            {
                _currentState = value;
                RaisePropertyChanged(nameof(CurrentState));
            }
        }

        /// <summary>
        /// Read straight from the workflow, so it shows the folder and not a file path.
        /// </summary>
        public string ProHearDbLocation => _dataFlow.ProHearDbPath;

        public ICommand SelectProHearDbLocationCommand { get; set; }

        private void ExecuteSelectProHearDbLocation(object obj)
        {

            var dlg = new OpenFileDialog
            {
                FileName = ProHearImportDataWorkflow.DataFileName,
                InitialDirectory = _dataFlow.ProHearDbPath,
                Filter = ProHearImportDataWorkflow.DataFileFilter,
                DefaultExt = ProHearImportDataWorkflow.DefaultFileExt
            };

            if (dlg.ShowDialog().GetValueOrDefault())
            {
                // Only the folder is kept. Picking C:\Data\other.dbc enables Yes only if
                // C:\Data\starbase.dbc exists. The property change and FireCanExecuteChanged make
                // the view re-read the path and re-run CanExecuteYes.
                _dataFlow.ProHearDbPath = Path.GetDirectoryName(dlg.FileName);
                RaisePropertyChanged(nameof(ProHearDbLocation));

                ((DelegateCommand)YesCommand).FireCanExecuteChanged();


            }
        }
    }
}
