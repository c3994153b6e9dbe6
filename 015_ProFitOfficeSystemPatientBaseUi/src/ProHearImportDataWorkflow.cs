/*
 * Drives the ProHear data import: it locates the ProHear data folder, shows the prompt, verifies
 * the source and runs the import with a progress dialog. The constructor takes the folder from the
 * registry. ContinueProHearImportDataWorkflow opens ProHearImportDataViewModel, whose Yes calls
 * InitiateImportData and whose No calls ExitProHearImportDataFlow. InitiateImportData creates the
 * importer kept for CancelImport and records tracking flags. It then either shows the open-error
 * dialog and exits, or shows the progress dialog and copies its completion flag. The caller's exit
 * callback runs when the user declines or verification fails, and is passed on to the progress
 * view model.
 */
using System;
using System.Globalization;
using System.IO;
using Microsoft.Win32;
using ProFit.Controls.CustomMessageCore;
using ProFit.Framework.Components;
using ProFit.OfficeSystem.PatientBase.Data;
using ProFit.OfficeSystem.PatientBase.Data.Common;
using ProFit.OfficeSystem.PatientBase.Data.ProHearImport;

namespace ProFit.OfficeSystem.PatientBase.Ui
{
    /// <summary>
    /// Manages the state of the import workflow 
    /// </summary>
    public class ProHearImportDataWorkflow
    {
        /// <summary>
        /// Created by InitiateImportData and kept so CancelImport can stop a running import; it is
        /// null until then.
        /// </summary>
        private ProHear32Import _importer;
        private readonly Guid _currentUserId;

        public ProHearImportDataWorkflow(Action exitWorkflow, bool isInitialWorkflow, Guid currentUserId)
        {
            _exitWorkflow = exitWorkflow;
            _isInitialWorkflow = isInitialWorkflow;
            _currentUserId = currentUserId;
            ResetProHearDatabasePathToDefault();
            IsImportComplete = false;
        }

        public bool IsImportComplete { get; private set; }
        public string ProHearDbPath { get; set; }

        /// <summary>
        /// The same test as IsProHearDataPathInvalid, negated.
        /// </summary>
        public bool IsImportAvailable => !( string.IsNullOrEmpty(ProHearDbPath) || !File.Exists(ProHearDbPath + @"\" + DataFileName) );

        public void ResetProHearDatabasePathToDefault()
        {
            // Reads the 32-bit registry view of HKLM. A missing subkey or value leaves
            // ProHearDbPath empty through the null-conditional chain instead of throwing.
            using (RegistryKey rk = RegistryKey.OpenBaseKey(RegistryHive.LocalMachine, RegistryView.Registry32))
            using (RegistryKey subkey = rk?.OpenSubKey(RegistryProhear))
            {
                ProHearDbPath = subkey?.GetValue(RegistryProhearDbLocationKey)?.ToString() ?? string.Empty;
            }
        }

        public void ContinueProHearImportDataWorkflow()
        {
            if (IsProHearDataPathInvalid())
            {
                DisplayProHearImportDataView(ProHearImportState.CannotLocate);
            }
            else
            {
                // Initial runs go straight to the import offer; other runs show the Menu state.
                ProHearImportState currentState =
                    _isInitialWorkflow ? ProHearImportState.CanStartImport : ProHearImportState.Menu;
                DisplayProHearImportDataView(currentState);
            }
        }

        public bool IsProHearDataPathInvalid()
        {
            // ProHearDbPath is a folder, and the data file is looked for inside it: C:\ProHear
            // gives C:\ProHear\starbase.dbc.
            return string.IsNullOrEmpty(ProHearDbPath) || !File.Exists(ProHearDbPath + @"\" + DataFileName);
        }

        /// <summary>
        /// Cancel the import
        /// </summary>
        public void CancelImport()
        {
            //If we have an importer, cancel the import
            if (_importer != null)
            {
                // Failures while cancelling are logged as warnings and swallowed, so CancelImport
                // does not throw them to the caller.
                try
                {
                    _importer.CancelImport();
                }
                catch (Exception ex)
                {
                    BasicLogManager.GetLogger(GetType()).Warn(string.Format(CultureInfo.InvariantCulture,
                        "PatientBase -  error cancel ProHear import, exception={0}", ex), null);
                }
            }
        }

        private void DisplayProHearImportDataView(ProHearImportState currentState)
        {
            var viewModel = new ProHearImportDataViewModel(this, currentState);
            // Initial runs use the stacked TopMostDialog path and later runs the WPFDialog path.
            // The call blocks until the prompt closes.
            viewModel.ShowModalDialog(
                new ProHearImportDataView(),
                viewModel,
                PatientBaseTranslator.GetString(ProFitStringEnums.ProFitPatientBaseStringKeys
                    .PatientBase_ProToolsImportDialogTitle),
                useInspireModalProcessing: !_isInitialWorkflow);

        }


        public void InitiateImportData()
        {
            // These tracking flags tell an import confirmed at the first prompt apart from one
            // started from the menu.
            PatientBaseRoot.Instance.DataTrackingManager.ImportingProHear = true;

            if (_isInitialWorkflow)
            {
                PatientBaseRoot.Instance.DataTrackingManager.ImportPromptConfirmation = true;
                PatientBaseRoot.Instance.DataTrackingManager.ImportedFromMenu = false;
            }
            else
            {
                PatientBaseRoot.Instance.DataTrackingManager.ImportedFromMenu = true;
            }

            _importer = new ProHear32Import(ProHearDbPath, _currentUserId);

            //Verify / open-if-it-works
            if (!_importer.VerifyDatabase())
            {
                // When verification fails, the error dialog is shown and the flow exits. No
                // progress dialog opens, and IsImportComplete stays false.
                var errorViewModel = new ProHearImportOpenErrorViewModel();
                errorViewModel.ShowModalDialog(
                    new ProHearImportOpenErrorView(),
                    errorViewModel,
                    PatientBaseTranslator.GetString(ProFitStringEnums.ProFitPatientBaseStringKeys.PatientBase_ErrorProtoolsImportTitle),
                    useInspireModalProcessing: !_isInitialWorkflow);

                ExitProHearImportDataFlow();
                return;
            }

            var viewModel = new ProHearImportProgressViewModel(_importer, _exitWorkflow, ProHearDbPath, _isInitialWorkflow);
            viewModel.ShowModalDialog(
                new ProHearImportProgressView(),
                viewModel,
                PatientBaseTranslator.GetString(ProFitStringEnums.ProFitPatientBaseStringKeys.PatientBase_TitleProToolsImportProgress),
                useInspireModalProcessing: !_isInitialWorkflow);

            // Read after the modal progress dialog returns, so it holds the final outcome.
            IsImportComplete = viewModel.IsImportComplete;
        }

        public bool IsCurrentDbAlreadyImported()
        {
            try
            {
                ILocalDatabaseMetadata activeDatabase = LocalSqlServersMetadata.Instance.DefaultServer.GetActiveDatabase();
                // A prior import is recognised by a text file named after the active database: an
                // active database "Clinic" with folder C:\ProHear checks C:\ProHear\Clinic.txt.
                // Any exception is logged and counted as not imported.
                return Directory.Exists(ProHearDbPath) &&
                       File.Exists(ProHearDbPath + @"\" + activeDatabase.DatabaseName + ".txt");

            }
            catch (Exception ex)
            {
                BasicLogManager.GetLogger(GetType()).Warn(string.Format(CultureInfo.InvariantCulture,
                    "PatientBase -  error checking if ProHear database is imported already, exception={0}", ex), null);
                return false;
            }
        }


        public const string DataFileFilter = " (*.dbc)|*.dbc";
        public const string DefaultFileExt = "dbc";
        public const string DataFileName = "starbase.dbc";

        /// <summary>
        /// Subkey under HKLM read by ResetProHearDatabasePathToDefault; its STARBASE value holds
        /// the data folder.
        /// </summary>
        private const string RegistryProhear = @"Software\Zenrovio Laboratories\ProHear\" + @"DBC Locations - Local";
        private const string RegistryProhearDbLocationKey = @"STARBASE";

        private readonly Action _exitWorkflow;
        private readonly bool _isInitialWorkflow;


        private void CancelAndExitProHearImportDataFlow()
        {
            // Stops the importer first, then ends the flow through the caller's callback.
            CancelImport();
            _exitWorkflow();
        }

        public void ExitProHearImportDataFlow()
        {
            // Marks the import as finished for tracking before handing control back to the caller.
            PatientBaseRoot.Instance.DataTrackingManager.ImportFinished = true;
            _exitWorkflow();
        }




    }
}
