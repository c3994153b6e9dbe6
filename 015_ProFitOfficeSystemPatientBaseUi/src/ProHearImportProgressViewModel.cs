/*
 * Runs a ProHear32Import on a BackgroundWorker as soon as it is constructed and relays the
 * importer's progress events to bindable properties on the UI dispatcher. When the worker
 * finishes, an error shows a message box and ends the workflow. A clean run records timing and
 * counts, then opens a modal review-and-confirm dialog. Confirming commits the import, writes a
 * marker file into the ProHear folder and reports success; declining cancels the import. The
 * Cancelled flag, set by the cancel command, is what stops the completion handler from acting
 * after the user has already left.
 */
using System;
using System.Collections.Generic;
using System.Configuration;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Windows;
using System.ComponentModel;
using System.Windows.Input;
using ProFit.Controls.CustomMessageCore;
using ProFit.Framework.Components;
using ProFit.OfficeSystem.PatientBase.Common;
using ProFit.OfficeSystem.PatientBase.Data;
using ProFit.OfficeSystem.PatientBase.Data.Common;
using ProFit.OfficeSystem.PatientBase.Data.Import;
using ProFit.OfficeSystem.PatientBase.Data.ProHearImport;
using Zenrovio.Shared.Controls.WPF;
using Zenrovio.Shared.Framework.MVVM;
using ProFitPatientBaseStringKeys = ProFitStringEnums.ProFitPatientBaseStringKeys;

namespace ProFit.OfficeSystem.PatientBase.Ui
{
    public class ProHearImportProgressViewModel : PatientBaseViewModelBase
    {
        /// <summary>
        /// One importer serves the whole workflow: its progress event is subscribed here, Import
        /// runs on the worker thread, and GetPreviewData, CommitImport and CancelImport are called
        /// later on the UI side.
        /// </summary>
        private ProHear32Import _importer;
        /// <summary>
        /// Started in the constructor and stopped when review begins; the elapsed seconds are
        /// stored as ImportTransferSeconds.
        /// </summary>
        private Stopwatch _stopwatch;
        private BackgroundWorker _importBackgroundWorker;
        /// <summary>
        /// Supplied by the caller and invoked after this dialog closes to leave the import
        /// workflow.
        /// </summary>
        private Action _exitWorkflow;
        /// <summary>
        /// Shown in the review dialog and used as the folder that receives the imported-marker
        /// file.
        /// </summary>
        private string _proHearDbPath;
        /// <summary>
        /// Passed negated as the last argument of ShowModalDialog for both the review and the error
        /// dialog.
        /// </summary>
        private bool _isInitialWorkflow;

        public ProHearImportProgressViewModel(ProHear32Import importer, Action exitWorkflow, string proHearDbPath, bool isInitialWorkflow)
        {
            _importer = importer;
            _exitWorkflow = exitWorkflow;
            _proHearDbPath = proHearDbPath;
            _isInitialWorkflow = isInitialWorkflow;

            // Subscribed before the worker starts so that no early progress event is missed; the
            // handler is called on the worker thread.
            _importer.ImportProgress += UpdateImportProgress;

            CurrentRecordCount = 0;
            // A total of 100 with a current count of 0 shows an empty bar until the first event
            // with positive counts arrives.
            TotalRecordCount = 100;
            TotalRecordLabel = string.Empty;
            CurrentRecordLabel = string.Empty;
            HelpAddress = string.Empty;
            OptimizingDatabase = false;

            CancelCommand = new DelegateCommand(ExecuteCancel);
            Cancelled = false;
            try
            {
                // The catch keeps the empty string only if reading the configuration throws; a
                // missing key makes the AppSettings indexer return null, which becomes
                // HelpAddress.
                HelpAddress = System.Configuration.ConfigurationManager.AppSettings["PatientBaseHelp"];
            }
            catch (Exception)
            {
            }

            // DoWork never reads CancellationPending, so the import is actually stopped through
            // _importer.CancelImport in ExecuteCancel.
            _importBackgroundWorker = new BackgroundWorker { WorkerSupportsCancellation = true, WorkerReportsProgress = true };
            _importBackgroundWorker.DoWork += ImportBackgroundWorkerDoWork;
            _importBackgroundWorker.RunWorkerCompleted += ImportBackgroundWorkerCompleted;
            if (!_importBackgroundWorker.IsBusy)
                _importBackgroundWorker.RunWorkerAsync();

            _stopwatch = new Stopwatch();
            _stopwatch.Start();
        }

        /// <summary>
        /// Set only by ExecuteCancel; once true, the completion handler shows no error and opens no
        /// review.
        /// </summary>
        public bool Cancelled { get; private set; }

        public ICommand CancelCommand { get; private set; }

        public bool ImportHasErrors { get; private set; }

        /// <summary>
        /// True only while the most recent progress event is OptimizingDatabase.
        /// </summary>
        public bool OptimizingDatabase { get; private set; }

        /// <summary>
        /// These setters raise no change notification; UpdateProgress raises it explicitly after it
        /// assigns them.
        /// </summary>
        public int TotalRecordCount { get; set; }
        public int CurrentRecordCount { get; set; }
        public string CurrentImportState { get; set; }

        public string TotalRecordLabel { get; set; }
        public string CurrentRecordLabel { get; set; }
        public string HelpAddress { get; private set; }

        /// <summary>
        /// Set only after CommitImport returned without throwing.
        /// </summary>
        public bool IsImportComplete { get; private set; }

        private void UpdateImportProgress(object sender, ImportProgressEventArgs e)
        {
            // BeginInvoke queues the update on the UI dispatcher without blocking the import
            // thread, because bound properties must change on the UI thread.
            System.Windows.Application.Current.Dispatcher.BeginInvoke((Action)delegate { UpdateProgress(e); });
        }

        private void ImportBackgroundWorkerDoWork(object sender, DoWorkEventArgs e)
        {
            // An exception thrown by Import is captured by the BackgroundWorker and reaches the
            // completion handler as e.Error.
            _importer?.Import();
        }

        /// <summary>
        /// There are three outcomes: an error without cancel shows an error box owned by Dialog,
        /// then closes and exits; success without cancel closes and opens review; after a cancel
        /// nothing happens here because ExecuteCancel has already closed and exited.
        /// </summary>
        private void ImportBackgroundWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
        {
            if (!Cancelled && e.Error != null)
            {
                var message = PatientBaseTranslator.GetString(ProFitPatientBaseStringKeys.ProHearImportOpenDmFailed);

                SimpleCustomWpfMessageBox.ShowWithCustomButtons(
                     PatientBaseTranslator.GetString(ProFitPatientBaseStringKeys.ImportingProHearDatabaseProgressErrorTitle),
                     message,
                     PatientBaseTranslator.GetString(ProFitPatientBaseStringKeys.CloseCmdLabel),
                     true,
                     CustomMessageBoxIcon.Error,
                     "ProHearImportErrorDialog",
                     Dialog);
                Dialog.Close();
                _exitWorkflow();
            }
            else if (!Cancelled)
            {
                Dialog.Close();
                DisplayReviewAndConfirmImport();
            }

            // The worker is disposed on every outcome, including cancel.
            _importBackgroundWorker.Dispose();

        }

        /// <summary>
        /// The stopwatch time and the imported client count are recorded first. The preview is then
        /// built under a wait cursor, and the modal review result decides between commit and
        /// cancel. Any exception raised along the way, including a commit failure rethrown by
        /// OnReviewConfirmation, ends in the catch block, which shows the open-error dialog.
        /// </summary>
        private void DisplayReviewAndConfirmImport()
        {
            try
            {
                if (_importer != null)
                {
                    _stopwatch.Stop();
                    PatientBaseRoot.Instance.DataTrackingManager.ImportTransferSeconds = _stopwatch.Elapsed.TotalSeconds;
                    var importedCount = _importer.ImportedClientCount;
                    PatientBaseRoot.Instance.DataTrackingManager.ImportRecordCount = importedCount;


                    ProHearReviewAndConfirmViewModel model;
                    // The finally block restores the cursor even when the preview query or
                    // provider construction throws.
                    ApplicationCursorManager.SetCursor(CursorType.Wait);
                    try
                    {
                        var searchResult = _importer.GetPreviewData();
                        var patientList = new List<IPatientBasePatient>();
                        // Preview patients are bound to the target database named by the
                        // importer's connection string, not to the ProHear source.
                        var currentDataProvider = new SqlPatientBaseDataProvider(_importer.TargetDbConnectionString);
                        var patientBaseApi = new PatientBasePreviewApi(currentDataProvider);
                        if (searchResult != null && searchResult.Clients != null)
                            patientList.AddRange(searchResult.Clients.Select(patient => (IPatientBasePatient)PatientBasePatient.CreatePatient(patientBaseApi, patient)));

                        model = new ProHearReviewAndConfirmViewModel(_proHearDbPath, patientList);

                    }
                    finally
                    {
                        ApplicationCursorManager.RestoreFromCursor(CursorType.Wait);
                    }
                    // The dialog is modal, so model.Result is read only after the user has pressed
                    // OK or Cancel in it.
                    ShowModalDialog(new ProHearReviewAndConfirmView(), model, PatientBaseTranslator.GetString(ProFitPatientBaseStringKeys.ReviewConfirmReviewDataTitle), !_isInitialWorkflow);

                    if (model.Result)
                        OnReviewConfirmation();
                    else
                    {
                        Dialog.Close();
                        // Declining review discards the staged import rather than committing it.
                        _importer.CancelImport();
                        _exitWorkflow();
                    }
                }
            }
            catch
            {
                // The error dialog is shown on a new view model, and _exitWorkflow then runs
                // whatever step failed.
                var errorModel = new ProHearImportOpenErrorViewModel();
                errorModel.ShowModalDialog(new ProHearImportOpenErrorView(), errorModel, PatientBaseTranslator.GetString(ProFitPatientBaseStringKeys.ProHearImportOpenDmFailed), !_isInitialWorkflow);
                _exitWorkflow();
            }
        }

        /// <summary>
        /// A commit failure is logged and rethrown, so it reaches the catch block in
        /// DisplayReviewAndConfirmImport. A failure to write the marker file is only logged as a
        /// warning, and the import still counts as complete.
        /// </summary>
        private void OnReviewConfirmation()
        {
            try
            {
                if (_importer != null)
                    _importer.CommitImport();
            }
            catch (Exception exception)
            {
                BasicLogManager.GetLogger(GetType()).Error(string.Format(CultureInfo.InvariantCulture, "PatientBase -  error comitting ProHear import, exception={0}", exception));
                throw;
            }

            try
            {
                MarkCurrentProHearDatabaseImported();
            }
            catch (Exception exception)
            {
                BasicLogManager.GetLogger(GetType()).Warn(string.Format(CultureInfo.InvariantCulture, "PatientBase -  error marking ProHear database as imported, exception={0}", exception));
            }

            IsImportComplete = true;
            SimpleCustomWpfMessageBox.ShowWithCustomButtons(
             PatientBaseTranslator.GetString(ProFitPatientBaseStringKeys.ImportingProHearDatabaseImportCompleteTitle),
             PatientBaseTranslator.GetString(ProFitPatientBaseStringKeys.ImportingProHearDatabaseImportCompleteDetailsMessage),
             PatientBaseTranslator.GetString(ProFitPatientBaseStringKeys.CloseCmdLabel),
             true,
             CustomMessageBoxIcon.Information,
             "ProHearSuccessDialog");
            Dialog.Close();
            _exitWorkflow();
        }


        /// <summary>
        /// The marker is written only when the ProHear folder exists. With folder P and active
        /// database D the file is P\D.txt; an existing file is truncated, and the stream is
        /// disposed at once so no handle stays open.
        /// </summary>
        private void MarkCurrentProHearDatabaseImported()
        {
            if (Directory.Exists(_proHearDbPath))
            {
                ILocalDatabaseMetadata metadata = LocalSqlServersMetadata.Instance.DefaultServer.GetActiveDatabase();
                File.Create(_proHearDbPath + "\\" + metadata.DatabaseName + ".txt").Dispose();
            }
        }

        /// <summary>
        /// Runs on the UI thread. Counts are always assigned, but bar and labels are notified only
        /// when both are positive; for example, TotalItems 200 with ItemCount 50 formats the labels
        /// with 200 and 50. An event with zero counts changes only the state text and the
        /// optimizing flag.
        /// </summary>
        private void UpdateProgress(ImportProgressEventArgs importProgressEventArgs)
        {
            TotalRecordCount = importProgressEventArgs.TotalItems;
            CurrentRecordCount = importProgressEventArgs.ItemCount;
            UpdateCurrentImportStateDisplay(importProgressEventArgs.ImportEvent);
            OptimizingDatabase = (importProgressEventArgs.ImportEvent == ImportEvent.OptimizingDatabase);

            if (TotalRecordCount > 0 && CurrentRecordCount > 0)
            {
                RaisePropertyChanged("TotalRecordCount");
                RaisePropertyChanged("CurrentRecordCount");
                TotalRecordLabel = string.Format(CultureInfo.CurrentCulture,
                         PatientBaseTranslator.GetString(ProFitPatientBaseStringKeys.ImportingProHearDatabaseProgressTotalRecordsLabel), TotalRecordCount);
                CurrentRecordLabel = string.Format(CultureInfo.CurrentCulture,
                         PatientBaseTranslator.GetString(ProFitPatientBaseStringKeys.ImportingProHearDatabaseProgressRecordsImportedLabel), CurrentRecordCount);
                RaisePropertyChanged("TotalRecordLabel");
                RaisePropertyChanged("CurrentRecordLabel");
            }
            RaisePropertyChanged("OptimizingDatabase");
        }

        private void UpdateCurrentImportStateDisplay(ImportEvent currentImportEvent)
        {
            switch (currentImportEvent)
            {
                case ImportEvent.ReadingClientHearingAids:
                    CurrentImportState = PatientBaseTranslator.GetString(ProFitPatientBaseStringKeys.ImportingProHearDatabaseProgressCurrentStateReadingLenses);
                    break;
                case ImportEvent.ReadingClientAppointments:
                    CurrentImportState = PatientBaseTranslator.GetString(ProFitPatientBaseStringKeys.ImportingProHearDatabaseProgressCurrentStateReadingAppointments);
                    break;
                case ImportEvent.ReadingClientReminders:
                    CurrentImportState = PatientBaseTranslator.GetString(ProFitPatientBaseStringKeys.ImportingProHearDatabaseProgressCurrentStateReadingReminders);
                    break;
                case ImportEvent.ReadingClientProHearFields:
                    CurrentImportState = PatientBaseTranslator.GetString(ProFitPatientBaseStringKeys.ImportingProHearDatabaseProgressCurrentStateReadingProHearFields);
                    break;
                case ImportEvent.ReadingClient:
                    CurrentImportState = PatientBaseTranslator.GetString(ProFitPatientBaseStringKeys.ImportingProHearDatabaseProgressCurrentStateReadingCustomers);
                    break;
                case ImportEvent.CreateTargetDatabase:
                    CurrentImportState = PatientBaseTranslator.GetString(ProFitPatientBaseStringKeys.ImportingProHearDatabaseProgressCurrentStateCreatingDatabase);
                    break;
                case ImportEvent.OptimizingDatabase:
                    CurrentImportState = PatientBaseTranslator.GetString(ProFitPatientBaseStringKeys.ImportingProHearDatabaseProgressCurrentStateOptimizing);
                    break;
                // Any event not listed above shows the preparing text.
                default:
                    CurrentImportState = PatientBaseTranslator.GetString(ProFitPatientBaseStringKeys.ImportingProHearDatabaseProgressCurrentStatePreparing);
                    break;
            }
            RaisePropertyChanged("CurrentImportState");
        }

        /// <summary>
        /// Cancelled is set first so the completion handler stays silent. The dialog closes and the
        /// workflow exits at once, without waiting for the worker to finish.
        /// </summary>
        private void ExecuteCancel(object parameter)
        {
            Cancelled = true;
            // Cancel import background worker
            _importBackgroundWorker.CancelAsync();
            _importer.CancelImport();
            Dialog.Close();
            _exitWorkflow();
        }
    }
}
