/*
 * Drives the step where the user describes a problem and then either uploads a zipped copy of the
 * log files or saves that zip to the desktop. The constructor fixes the zip and desktop paths and
 * builds three buttons. Only the send button is gated by validation, because ErrorsChanged raises
 * its CanExecuteChanged. Contact name and email or phone are stored on the shared model, while the
 * description and the include flags live only here. A successful upload records a submission on
 * the model and requests the next step; any failure is logged and shown in a message box.
 */
using System.ComponentModel;
using System.Diagnostics.CodeAnalysis;
using System.Globalization;
using System.IO;
using ProFit.Controls.CustomMessageCore;
using ProFit.Framework.Components;
using ProFit.Framework.Components.Json;
using ProFit.Framework.Configuration;
using ProFit.Resources.GlobalResources;
using Zenrovio.Shared.Controls.WPF;
using Zenrovio.Shared.Framework.MVVM;
using ApplicationCursorManager = Zenrovio.Shared.Controls.WPF.ApplicationCursorManager;

namespace ProFit.Framework.UnhandledExceptions.ReportAProblem;

public class ExperiencingAnIssueViewModel : BaseReportAProblemStepViewModel
{
    /// <summary>
    /// Kept as a field so that validation changes can make the button re-query
    /// CanExecuteSendLogFiles through FireCanExecuteChanged.
    /// </summary>
    private readonly AsyncDelegateCommand _sendLogFilesCommand;
    
    /// <summary>
    /// Upload client owned by this view model and disposed in Dispose.
    /// </summary>
    private readonly LogFileUploadWebService _client = new LogFileUploadWebService();
    
    private readonly string _zipPath;
    
    private readonly string _zipDesktopPath;
    
    private string _description;
    
    public ExperiencingAnIssueViewModel(ReportAProblemModel model, IReportAProblemDataProvider dataProvider) : base(model, dataProvider)
    {
        // Both the upload and the desktop copy read the archive from this path after ZipLogFiles
        // has run, and it uses the same file name that is passed to ZipLogFiles.
        _zipPath = Path.Combine(AppPathManager.LogFilesDirectory, DataProvider.ZipFileName);
        // Destination of the desktop copy; File.Copy overwrites any file already there.
        _zipDesktopPath = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.Desktop), DataProvider.ZipFileName);

        _sendLogFilesCommand = new AsyncDelegateCommand(ExecuteSendLogFilesAsync, CanExecuteSendLogFiles);
        SendLogFilesButton = new ButtonViewModel(_sendLogFilesCommand)
        {
            Caption = DataProvider.SendLogFiles,
        };
        
        SaveToDesktopButton = new ButtonViewModel(new DelegateCommand(ExecuteSaveToDesktop))
        {
            Caption = DataProvider.SaveToDesktop
        };

        // Shown only when the ShowTechnicalToolbox app setting is true; a missing setting yields
        // null and so counts as false.
        SaveToDesktopAndClearButton = new ButtonViewModel(new DelegateCommand(ExecuteSaveToDesktopAndClear))
        {
            Caption = DataProvider.SaveToDesktopAndClear,
            IsAvailable = AppConfigSettings.GetAppSettingBool("ShowTechnicalToolbox") ?? false,
        };

        // Validation changes on the contact fields re-evaluate whether sending is allowed; the
        // handler is detached in Dispose.
        ErrorsChanged += ExperiencingAnIssueViewModel_ErrorsChanged;
    }

    public override ReportAProblemStep Step => ReportAProblemStep.ExperiencingAnIssue;

    public ButtonViewModel SaveToDesktopButton { get; init; }
    
    public ButtonViewModel SaveToDesktopAndClearButton { get; init; }
    
    public ButtonViewModel SendLogFilesButton { get; init; }

    /// <summary>
    /// Writes go to the shared model, and an unchanged value skips both the write and revalidation.
    /// </summary>
    public string ContactName
    {
        get => _model.ContactName;
        set
        {
            if (_model.ContactName != value)
            {
                _model.ContactName = value;
                ValidateProperty(nameof(ContactName));
            }
        }
    }

    public string EmailOrPhoneNumber
    {
        get => _model.ContactEmailOrPhoneNumber;
        set
        {
            if (_model.ContactEmailOrPhoneNumber != value)
            {
                _model.ContactEmailOrPhoneNumber = value;
                ValidateProperty(nameof(EmailOrPhoneNumber));
            }
        }
    }

    /// <summary>
    /// Not validated and raises no change notification; the value goes straight to the model.
    /// </summary>
    public string AccountNumber { get => _model.AccountNumber; set => _model.AccountNumber = value; }

    /// <summary>
    /// Held only on this view model, not on the shared model, and copied into the submission record
    /// after a successful upload.
    /// </summary>
    public string Description
    {
        get => _description;
        set => SetProperty(ref _description, value);
    }

    private bool _includeNoahLogs;

    public bool IncludeNoahLogs
    {
        get => _includeNoahLogs;
        set => SetProperty(ref _includeNoahLogs, value);
    }

    private bool _includeDiagnosticData;

    public bool IncludeDiagnosticData
    {
        get => _includeDiagnosticData;
        set => SetProperty(ref _includeDiagnosticData, value);
    }

    private bool _contactMe;

    public bool ContactMe
    {
        get => _contactMe;
        set
        {
            // Only a real change revalidates both contact fields, so turning ContactMe off clears
            // their errors and turning it on flags blanks. Example: if ContactMe becomes true
            // while ContactName is "  ", ContactName gets an error, ErrorsChanged fires and the
            // send button disables.
            if (SetProperty(ref _contactMe, value))
            {
                ValidateProperty(nameof(ContactName));
                ValidateProperty(nameof(EmailOrPhoneNumber));
            }
        }
    }

    /// <summary>
    /// Only the two contact fields have rules, and any other name leaves errors untouched. Each
    /// branch clears before adding, so repeated validation does not stack messages.
    /// </summary>
    protected override void ValidateProperty(string propertyName)
    {
        if (propertyName == nameof(ContactName))
        {
            ClearErrors(nameof(ContactName));

            if (ContactMe && string.IsNullOrWhiteSpace(ContactName))
            {
                AddError(nameof(ContactName), DataProvider.ContactMeInfoTooltip);
            }
        }
        else if (propertyName == nameof(EmailOrPhoneNumber))
        {
            ClearErrors(nameof(EmailOrPhoneNumber));

            if (ContactMe && string.IsNullOrWhiteSpace(EmailOrPhoneNumber))
            {
                AddError(nameof(EmailOrPhoneNumber), DataProvider.ContactMeInfoTooltip);
            }
        }
    }

    private async Task ExecuteSendLogFilesAsync(object e)
    {
        // The wait cursor covers both zipping and upload and is restored when the using block
        // ends, even after an exception.
        using (ApplicationCursorManager.SetDisposableCursor(CursorType.Wait))
        {
            UploadResult? uploadResult = null;
            
            // Zip and upload errors are logged rather than thrown, which leaves uploadResult null
            // so the failure path below runs.
            try
            {
                // Rebuilds the archive with the current include choices before each upload.
                ProFitLogFilesHelper.ZipLogFiles(DataProvider.ZipFileName, IncludeNoahLogs, IncludeDiagnosticData);
                
                uploadResult = await _client.UploadLogFileAsync(_zipPath,
                                                                DataProvider.Application,
                                                                DataProvider.Country,
                                                                DataProvider.TargetAudience,
                                                                DataProvider.Locale,
                                                                DataProvider.ApplicationVersion,
                                                                MachineInfo.IsZenrovioMachine(),
                                                                Description,
                                                                ContactName,
                                                                EmailOrPhoneNumber,
                                                                AccountNumber,
                                                                ContactMe);

            }
            catch (Exception ex)
            {
                var log = BasicLogManager.GetLogger(GetType());
                log.Error("Unable to send log files.", ex);        
            }

            // A null result, left by an exception, counts as a failure just like a result whose
            // Success is false.
            if (uploadResult?.Success ?? false)
            {
                // Adding to the model raises its Updated event, which refreshes the
                // previous-submissions table. The submission is inserted at index 0, where the
                // next step reads its retrieval code.
                _model.Add(new ReportAProblemSubmissionModel(uploadResult.RetrievalCode, Description));

                OnRequestNextStep();
            }
            else
            {
                // The error text is the localized format filled with the configured support email
                // address, using the current culture.
                SimpleCustomWpfMessageBox.ShowWithCustomButtons(
                    string.Format(CultureInfo.CurrentCulture, DataProvider.SendLogFilesErrorMessageFormat, UIConfigurationManager.SupportEmail),
                    DataProvider.SaveToDesktopConfirmationHeader,
                    DataProvider.OK,
                        true, button2Label: null);
            }
        }
    }

    /// <summary>
    /// Sending is allowed only while no validation errors exist; the two save buttons have no such
    /// check.
    /// </summary>
    private bool CanExecuteSendLogFiles(object e)
    {
        return !HasErrors;
    }

    [SuppressMessage("Roslynator", "RCS1163:Unused parameter.", Justification = "Props for converting between old STA thread to new WPF command pattern.")]
    private void ExecuteSaveToDesktop(object e)
    {
        // The confirmation format receives the zip file name, and a failure shows a fixed message
        // instead.
        var message = TrySaveLogFilesToDesktop()
            ? string.Format(CultureInfo.InvariantCulture, DataProvider.SaveToDesktopConfirmationMessageFormat, DataProvider.ZipFileName)
            : DataProvider.SaveToDesktopFailedMessage;

        SimpleCustomWpfMessageBox.ShowWithCustomButtons(
            message,
            DataProvider.SaveToDesktopConfirmationHeader,
            DataProvider.OK,
                true, button2Label: null);
    }

    [SuppressMessage("Roslynator", "RCS1163:Unused parameter.", Justification = "Props for converting between old STA thread to new WPF command pattern.")]
    private void ExecuteSaveToDesktopAndClear(object e)
    {
        // Clearing runs only if the desktop save succeeded, because && short-circuits. A failure
        // in either step shows the same failure message.
        var message = TrySaveLogFilesToDesktop() && ProFitLogFilesHelper.TryClearLogFiles()
            ? string.Format(CultureInfo.InvariantCulture, DataProvider.SaveToDesktopAndClearConfirmationMessageFormat, DataProvider.ZipFileName)
            : DataProvider.SaveToDesktopAndClearFailedMessage;

        SimpleCustomWpfMessageBox.ShowWithCustomButtons(
            message,
            DataProvider.SaveToDesktopConfirmationHeader,
            DataProvider.OK,
                true, button2Label: null);
    }

    /// <summary>
    /// Returns false instead of throwing, so callers only have to choose which message to show.
    /// </summary>
    private bool TrySaveLogFilesToDesktop()
    {
        using (ApplicationCursorManager.SetDisposableCursor(CursorType.Wait))
        {
            var success = true;
            
            try
            {
                ProFitLogFilesHelper.ZipLogFiles(DataProvider.ZipFileName, IncludeNoahLogs, IncludeDiagnosticData);
                // Overwrites an earlier copy already on the desktop.
                File.Copy(_zipPath, _zipDesktopPath, true);
            }
            catch (Exception ex)
            {
                BasicLogManager.GetLogger(GetType()).Error("Unable to save log files to desktop.", ex);
                success = false;
            }
            
            return success;
        }
    }

    private void ExperiencingAnIssueViewModel_ErrorsChanged(object? sender, DataErrorsChangedEventArgs e)
    {
        _sendLogFilesCommand.FireCanExecuteChanged();
    }

    /// <summary>
    /// After the base cleanup, disposes the upload client and detaches the ErrorsChanged handler.
    /// </summary>
    public override void Dispose()
    {
        base.Dispose();
        _client?.Dispose();
        ErrorsChanged -= ExperiencingAnIssueViewModel_ErrorsChanged;
    }
}
