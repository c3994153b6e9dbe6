/*
 * Backs the step shown after a successful upload, exposing the newest submission's retrieval code
 * and the shared previous-submissions table. The copy command puts a link built from that code
 * onto the clipboard, then sets a success flag that a one-second timer clears. The table view
 * model is disposed along with this step.
 */
using System.Windows.Input;
using System.Windows.Threading;
using ProFit.Framework.Configuration;
using ProFit.Framework.Utils;
using Zenrovio.Shared.Framework.MVVM;
using Key = System.Windows.Input.Key;

namespace ProFit.Framework.UnhandledExceptions.ReportAProblem;

public class LogFilesSentViewModel : BaseReportAProblemStepViewModel
{
    private DispatcherTimer? _copySucceededTimer;

    private ICommand? _copyToClipboardCommand;

    private bool _copyToClipboardSucceeded;
    
    public LogFilesSentViewModel(ReportAProblemModel model, IReportAProblemDataProvider dataProvider, PreviousSubmissionsTableViewModel previousSubmissionsTableViewModel) : base(model, dataProvider)
    {
        ArgumentNullException.ThrowIfNull(previousSubmissionsTableViewModel);
        PreviousSubmissionsTableViewModel = previousSubmissionsTableViewModel;
    }

    public override ReportAProblemStep Step => ReportAProblemStep.LogFilesSent;

    /// <summary>
    /// Index 0 holds the most recently added submission because the model inserts at the front. At
    /// least one submission must exist when this is read.
    /// </summary>
    public string? RetrievalCode => _model.Submissions[0]?.RetrievalCode;

    public PreviousSubmissionsTableViewModel PreviousSubmissionsTableViewModel { get; }
    
    public ICommand CopyToClipboardCommand => _copyToClipboardCommand ??= new DelegateCommand(ExecuteCopyToClipboard);

    public bool CopyToClipboardSucceeded
    {
        get => _copyToClipboardSucceeded;
        set => SetProperty(ref _copyToClipboardSucceeded, value);
    }

    /// <summary>
    /// Read from the app setting on each access, and a missing setting means hidden.
    /// </summary>
    public bool ShowCopyToClipboard => AppConfigSettings.GetAppSettingBool("ShowTechnicalToolbox") ?? false;

    /// <summary>
    /// The retrieval code can change when a submission is added, so bindings are told to read it
    /// again.
    /// </summary>
    protected override void OnModelUpdated(object? sender, EventArgs e)
    {
        OnPropertyChanged(nameof(RetrievalCode));
    }

    private void ExecuteCopyToClipboard(object? e)
    {
        var submission = _model.Submissions[0];
        var retrievalCode = submission.RetrievalCode;
        var description = submission.Description;
        
        // Holding either Ctrl key limits the plain-text clipboard form to the bare URL; otherwise
        // it carries the link text, the URL and the description.
        var plainTextLink = Keyboard.IsKeyDown(Key.LeftCtrl) || Keyboard.IsKeyDown(Key.RightCtrl)
            ? PlainTextLink.RawUrlOnly
            : PlainTextLink.LinkTextThenUrlThenDescription;
        
        ClipboardUtils.CopyRichLink($"https://fittinglogfiles.example/code/{retrievalCode}", retrievalCode, description, ": ", true, plainTextLink);

        CopyToClipboardSucceeded = true;

        // Created once on the current dispatcher. Stopping and restarting it on each copy keeps
        // the flag visible a full second after the latest click.
        _copySucceededTimer ??= new DispatcherTimer(TimeSpan.FromSeconds(1), DispatcherPriority.Normal, OnHideCopySucceeded, Dispatcher.CurrentDispatcher);

        _copySucceededTimer?.Stop();
        _copySucceededTimer?.Start();
    }

    private void OnHideCopySucceeded(object? s, EventArgs e)
    {
        _copySucceededTimer?.Stop();
        CopyToClipboardSucceeded = false;
    }

    public override void Dispose()
    {
        base.Dispose();
        PreviousSubmissionsTableViewModel.Dispose();
        // Stops the timer so that its tick no longer clears the flag after disposal.
        _copySucceededTimer?.Stop();
    }
}
