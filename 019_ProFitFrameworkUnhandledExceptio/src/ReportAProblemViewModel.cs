/*
 * Drives the report-a-problem dialog. Sending zips the logs, uploads them and records a
 * submission, moving State to LogFilesSent. Submit then attaches the description and contact
 * details and moves State to ThankYou. The constructor loads earlier submissions from a JSON file
 * in the common application data directory. Close and Done write the whole model back, but only
 * when a new submission was made in this session. Save-to-desktop zips the logs and copies the
 * archive over any existing desktop copy. Dispose releases the upload client.
 */
using ProFit.Controls.CustomMessageCore;
using ProFit.Framework.Components;
using ProFit.Framework.Components.Json;
using ProFit.Framework.Configuration;
using ProFit.Resources.GlobalResources;
using Zenrovio.Shared.Controls.WPF;
using Zenrovio.Shared.Framework.MVVM;
using Shared.Framework.MVVM;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Input;

namespace ProFit.Framework.UnhandledExceptions
{
    public class ReportAProblemViewModel : BaseNotifyPropertyChanged, IDisposable
    {
        /// <summary>
        /// History file, read once in the constructor and rewritten by the close wrapper.
        /// </summary>
        private const string SUPPORT_REQUESTS_FILENAME = "ProFitSupportRequests.json";

        /// <summary>
        /// Send and save read the archive from here after ZipLogFiles runs. They therefore depend
        /// on the archive being written to the log files directory under ZipFileName.
        /// </summary>
        private readonly string _zipPath;
        private readonly string _zipDesktopPath;

        /// <summary>
        /// Starts at ExperiencingAnIssue, the default enum value. The constructor never assigns
        /// State, so the button rules in its setter take effect only on the first assignment.
        /// </summary>
        private ReportAProblemState _state;

        /// <summary>
        /// One client serves both the upload and the later add-information call, and Dispose
        /// releases it.
        /// </summary>
        private LogFileUploadWebService _client = new LogFileUploadWebService();
        /// <summary>
        /// Display list kept in step with the model's submissions: newest first, with each new
        /// upload inserted at index 0.
        /// </summary>
        private readonly ObservableCollectionEx<ReportAProblemSubmissionViewModel> _submissionViewModels = new ObservableCollectionEx<ReportAProblemSubmissionViewModel>();

        private readonly ReportAProblemModel _model;

        /// <summary>
        /// Set only after a successful upload. Submit reads its retrieval code, and the close
        /// wrapper treats a non-null value as the signal to save.
        /// </summary>
        private ReportAProblemSubmissionViewModel _newSubmission;

        public event EventHandler StateChanged;

        public ReportAProblemViewModel(IReportAProblemDataProvider dataProvider, DelegateCommand closeCommand)
        {
            // The provider is required because every path and caption below is read from it.
            DataProvider = dataProvider ?? throw new ArgumentNullException(nameof(dataProvider));

            _zipPath = Path.Combine(AppPathManager.LogFilesDirectory, DataProvider.ZipFileName);
            _zipDesktopPath = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.Desktop), DataProvider.ZipFileName);

            SendLogFilesButton = new ButtonViewModel(new AsyncDelegateCommand(ExecuteSendLogFilesAsync))
            {
                Caption = DataProvider.SendLogFiles
            };
            SubmitButton = new ButtonViewModel(new AsyncDelegateCommand(ExecuteSubmitAsync))
            {
                Caption = DataProvider.Submit
            };
            // Navigation commands only change State; the setter then updates button availability.
            ViewPreviousSubmissionsButton = new ButtonViewModel(new DelegateCommand(_ => { State = ReportAProblemState.PreviousSubmissions; }))
            {
                Caption = DataProvider.ViewPreviousSubmissions
            };
            BackToReportAProblemButton = new ButtonViewModel(new DelegateCommand(_ => { State = ReportAProblemState.ExperiencingAnIssue; }))
            {
                Caption = DataProvider.BackToReportAProblem
            };
            // Close and Done share this wrapper, so either one saves the history before running
            // the caller's close command. If the write throws, the close command is not run.
            var closeWrappedCommand = new WrappedCommand(
                closeCommand,
                obj =>
                {
                    // The model is saved only after a successful upload in this session. Contact
                    // details edited without an upload are not persisted.
                    if (NewSubmission is not null)
                    {
                        var filePath = Path.Combine(AppPathManager.CommonApplicationDataDirectory, SUPPORT_REQUESTS_FILENAME);
                        var json = _model.Serialize();

                        File.WriteAllText(filePath, json);
                    }
                    closeCommand.Execute(obj);
                });
            CloseButton = new ButtonViewModel(closeWrappedCommand)
            {
                Caption = DataProvider.Close
            };
            DoneButton = new ButtonViewModel(closeWrappedCommand)
            {
                Caption = DataProvider.Done
            };
            SaveToDesktopButton = new ButtonViewModel(new DelegateCommand(ExecuteSaveToDesktop))
            {
                Caption = DataProvider.SaveToDesktop
            };
            SaveToDesktopAndClearButton = new ButtonViewModel(new DelegateCommand(ExecuteSaveToDesktopAndClear))
            {
                Caption = DataProvider.SaveToDesktopAndClear,
                IsAvailable = AppConfigSettings.GetAppSettingBool("ShowTechnicalToolbox").GetValueOrDefault()
            };

            var filePath = Path.Combine(AppPathManager.CommonApplicationDataDirectory, SUPPORT_REQUESTS_FILENAME);
            if (File.Exists(filePath))
            {
                var previousRequests = File.ReadAllText(filePath);
                // Deserialization errors are not caught here, so a malformed history file makes
                // the constructor throw.
                _model = VersionedJsonSerializable<ReportAProblemModel>.Deserialize(previousRequests);
                // Sorted newest first for display; the model's own list order is left as loaded.
                foreach (var submission in _model.Submissions.OrderByDescending(x => x.SubmissionTimestampUtc))
                {
                    _submissionViewModels.Add(new ReportAProblemSubmissionViewModel(submission));
                }
            }
            else
            {
                _model = new ReportAProblemModel();
            }
        }

        public ReportAProblemState State
        {
            get => _state;
            set
            {
                SetProperty(ref _state, value);
                // Availability by page: ExperiencingAnIssue offers View Previous and Close,
                // LogFilesSent offers Close only, ThankYou offers Done, and PreviousSubmissions
                // offers Back and Done.
                ViewPreviousSubmissionsButton.IsAvailable = _state == ReportAProblemState.ExperiencingAnIssue;
                BackToReportAProblemButton.IsAvailable = _state == ReportAProblemState.PreviousSubmissions;
                CloseButton.IsAvailable = _state is ReportAProblemState.ExperiencingAnIssue or ReportAProblemState.LogFilesSent;
                DoneButton.IsAvailable = _state is ReportAProblemState.ThankYou or ReportAProblemState.PreviousSubmissions;

                // Raised on every assignment, even when the value is unchanged, because the result
                // of SetProperty is ignored.
                StateChanged?.Invoke(this, EventArgs.Empty);
            }
        }

        public ButtonViewModel SendLogFilesButton { get; init; }

        public ButtonViewModel SubmitButton { get; init; }
        public ButtonViewModel ViewPreviousSubmissionsButton { get; init; }
        public ButtonViewModel BackToReportAProblemButton { get; init; }
        public ButtonViewModel CloseButton { get; init; }
        public ButtonViewModel DoneButton { get; init; }
        public ButtonViewModel SaveToDesktopButton { get; init; }
        public ButtonViewModel SaveToDesktopAndClearButton { get; init; }

        /// <summary>
        /// The three contact properties write straight into the model, so Submit sends them and the
        /// close step saves them.
        /// </summary>
        public string ContactName
        {
            get => _model.ContactName;
            set
            {
                _model.ContactName = value;
            }
        }

        public string EmailOrPhoneNumber
        {
            get => _model.ContactEmailOrPhoneNumber;
            set
            {
                _model.ContactEmailOrPhoneNumber = value;
            }
        }

        public string AccountNumber
        {
            get => _model.AccountNumber;
            set
            {
                _model.AccountNumber = value;
            }
        }

        /// <summary>
        /// Exposes the observable collection, so inserts made after an upload reach the bound
        /// table.
        /// </summary>
        public IEnumerable<ReportAProblemSubmissionViewModel> Submissions => _submissionViewModels;

        public ReportAProblemSubmissionViewModel NewSubmission
        {
            get => _newSubmission;
            set
            {
                SetProperty(ref _newSubmission, value);
            }
        }

        public IReportAProblemDataProvider DataProvider { get; init; }

        private async Task ExecuteSendLogFilesAsync(object e)
        {
            using (ApplicationCursorManager.SetDisposableCursor(CursorType.Wait))
            {
                // Stays null if zipping or uploading throws, and the null check below then takes
                // the failure branch.
                UploadResult result = null!;
                try
                {
                    // Rebuilds the archive on every send, so it includes the latest log output.
                    ProFitLogFilesHelper.ZipLogFiles(DataProvider.ZipFileName);

                    result = await _client.UploadLogFileAsync(
                        _zipPath,
                        DataProvider.Application,
                        DataProvider.Country,
                        DataProvider.TargetAudience,
                        DataProvider.Locale,
                        DataProvider.ApplicationVersion,
                        MachineInfo.IsZenrovioMachine());
                }
                catch (Exception ex)
                {
                    BasicLogManager.GetLogger(GetType()).Error("Unable to send log files.", ex);
                }

                // A null result or Success false shows the error message and leaves State
                // unchanged.
                if (result?.Success == true)
                {
                    var newModel = new ReportAProblemSubmissionModel(result.RetrievalCode);
                    // The model and the display list both insert at the front, which keeps the two
                    // in the same newest-first order.
                    _model.Add(newModel);

                    NewSubmission = new ReportAProblemSubmissionViewModel(newModel);
                    _submissionViewModels.Insert(0, NewSubmission);

                    State = ReportAProblemState.LogFilesSent;
                }
                else
                {
                    // Show Message
                    SimpleCustomWpfMessageBox.ShowWithCustomButtons(
                        string.Format(CultureInfo.CurrentCulture, DataProvider.SendLogFilesErrorMessageFormat, UIConfigurationManager.SupportEmail),
                        DataProvider.SaveToDesktopConfirmationHeader,
                        DataProvider.OK,
                        true,
                        CustomMessageBoxIcon.Information,
                        buttonCustomUri: "",
                        topMostDialogOwner: null,
                        showEmailSupportButton: false,
                        uriCommandResolver: null);
                }
            }
        }

        private async Task ExecuteSubmitAsync(object e)
        {
            using (ApplicationCursorManager.SetDisposableCursor(CursorType.Wait))
            {
                // Same pattern as sending: the result stays null on any exception, including a
                // null NewSubmission, so the error message is shown.
                UpdateResult result = null!;
                try
                {
                    result = await _client.AddInformationToUploadedFileAsync(
                        NewSubmission.RetrievalCode,
                        NewSubmission.Description,
                        ContactName,
                        EmailOrPhoneNumber,
                        AccountNumber);

                    // Logs the server's message whether or not the update succeeded.
                    BasicLogManager.GetLogger(GetType()).Info($"Message from {nameof(_client.AddInformationToUploadedFileAsync)}: {result.Message}.");
                }
                catch (Exception ex)
                {
                    BasicLogManager.GetLogger(GetType()).Error("Unable to add information to uploaded file.", ex);
                }

                if (result?.Success == true)
                {
                    // Only success advances to ThankYou; a failure keeps the form so the user can
                    // retry.
                    State = ReportAProblemState.ThankYou;
                }
                else
                {
                    // Show Message
                    SimpleCustomWpfMessageBox.ShowWithCustomButtons(
                        DataProvider.SubmitErrorMessage,
                        DataProvider.SaveToDesktopConfirmationHeader,
                        DataProvider.OK,
                        true,
                        CustomMessageBoxIcon.Information,
                        buttonCustomUri: "",
                        topMostDialogOwner: null,
                        showEmailSupportButton: false,
                        uriCommandResolver: null);
                }
            }
        }

        private void ExecuteSaveToDesktop(object e)
        {
            var saveSuccessful = TrySaveLogFilesToDesktop();
            // Formats with the invariant culture, inserting ZipFileName into the translated
            // template.
            var message = saveSuccessful
                ? string.Format(CultureInfo.InvariantCulture, DataProvider.SaveToDesktopConfirmationMessageFormat, DataProvider.ZipFileName)
                : DataProvider.SaveToDesktopFailedMessage;

            SimpleCustomWpfMessageBox.ShowWithCustomButtons(
                message,
                DataProvider.SaveToDesktopConfirmationHeader,
                DataProvider.OK,
                true,
                CustomMessageBoxIcon.Information,
                buttonCustomUri: "",
                topMostDialogOwner: null,
                showEmailSupportButton: false,
                uriCommandResolver: null);
        }

        private void ExecuteSaveToDesktopAndClear(object e)
        {
            var saveSuccessful = TrySaveLogFilesToDesktop();
            // Short-circuit evaluation means clearing is attempted only after the copy succeeded,
            // so the logs stay in place if the save failed.
            var clearSuccessful = saveSuccessful && ProFitLogFilesHelper.TryClearLogFiles();
            // A single failure message covers both a failed save and a failed clear.
            var message = saveSuccessful && clearSuccessful
                ? string.Format(CultureInfo.InvariantCulture, DataProvider.SaveToDesktopAndClearConfirmationMessageFormat, DataProvider.ZipFileName)
                : DataProvider.SaveToDesktopAndClearFailedMessage;

            SimpleCustomWpfMessageBox.ShowWithCustomButtons(
                message,
                DataProvider.SaveToDesktopConfirmationHeader,
                DataProvider.OK,
                true,
                CustomMessageBoxIcon.Information,
                buttonCustomUri: "",
                topMostDialogOwner: null,
                showEmailSupportButton: false,
                uriCommandResolver: null);
        }

        /// <summary>
        /// Catches every exception and returns false, so callers choose the message without
        /// handling errors themselves. The copy overwrites any existing desktop archive.
        /// </summary>
        private bool TrySaveLogFilesToDesktop()
        {
            using (ApplicationCursorManager.SetDisposableCursor(CursorType.Wait))
            {
                var success = true;
                try
                {
                    ProFitLogFilesHelper.ZipLogFiles(DataProvider.ZipFileName);
                    File.Copy(
                        _zipPath,
                        _zipDesktopPath,
                        true);
                }
                catch (Exception ex)
                {
                    BasicLogManager.GetLogger(GetType()).Error("Unable to save log files to desktop.", ex);
                    success = false;
                }
                return success;
            }
        }

        public void Dispose()
        {
            _client?.Dispose();
        }
    }
}
