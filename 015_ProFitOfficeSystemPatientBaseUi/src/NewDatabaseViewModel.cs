/*
 * Backs the dialog that creates a new database through the SqlDatabaseManager passed to the
 * constructor. Continue first checks that a name was entered. It then replaces problem characters
 * in the name, adds the database and closes the dialog. NewDataBaseCreated becomes true only after
 * AddDatabase returns without throwing, so the caller can read it after the dialog closes to tell
 * success from Cancel or failure. A failed add is logged and reported in a message box, and the
 * dialog stays open for another try.
 */
using System;
using System.Globalization;
using System.Windows.Input;
using ProFit.Controls.CustomMessageCore;
using ProFit.OfficeSystem.PatientBase.Data;
using Shared.Framework.MVVM;
using Zenrovio.Shared.Framework.MVVM;
using Zenrovio.Shared.Controls.WPF;
using ProFitStringEnums;
using ProFit.OfficeSystem.PatientBase.Data.Common;
using ProFit.Framework.Components;

namespace ProFit.OfficeSystem.PatientBase.Ui
{
    public class NewDatabaseViewModel : PatientBaseViewModelBase
    {
        private readonly SqlDatabaseManager _sqlDbManager;

        public ICommand ContinueCommand { get; private set; }
        public ICommand CancelCommand { get; private set; }

        public bool NewDataBaseCreated { get; private set; }

        public string DatabaseName { get; set; }

        public NewDatabaseViewModel(SqlDatabaseManager sqlDbManager)
        {
            _sqlDbManager = sqlDbManager;
            ContinueCommand = new DelegateCommand(ExecuteOk);
            CancelCommand = new DelegateCommand(ExecuteCancel);
        }

        private void ExecuteCancel(object parameter)
        {
            Dialog.Close();
        }

        private void ExecuteOk(object parameter)
        {
            // Only null and empty names stop here; a name made only of spaces passes on to the
            // character replacement and AddDatabase.
            if (String.IsNullOrEmpty(DatabaseName))
            {
                SimpleCustomWpfMessageBox.Show(PatientBaseTranslator.GetString(ProFitPatientBaseStringKeys.PleaseEnterDatabaseName), string.Empty, MessageBoxButtons.Ok, CustomMessageBoxIcon.ProFit, string.Empty, Dialog);
                return;
            }

            try
            {
                _sqlDbManager.AddDatabase(DataUtilities.ReplaceProblemCharsInStringDatabaseName(DatabaseName));
                // Set before Close so the flag is already true when whoever opened the dialog
                // checks it after the close.
                NewDataBaseCreated = true;
                Dialog.Close();
            }
            catch (Exception ex)
            {
                // The whole exception, including its stack trace, goes into the log, while the
                // user sees only the translated corruption message.
                BasicLogManager.GetLogger(GetType()).Error(String.Format(CultureInfo.InvariantCulture, "PatientBase - Error adding new database, exception={0}", ex));

                SimpleCustomWpfMessageBox.Show(PatientBaseTranslator.GetString(ProFitPatientBaseStringKeys.ProFitPatientBaseCorruptionDetected), string.Empty, MessageBoxButtons.Ok, CustomMessageBoxIcon.ProFit, string.Empty, Dialog);
            }
            
        }

    }
}
