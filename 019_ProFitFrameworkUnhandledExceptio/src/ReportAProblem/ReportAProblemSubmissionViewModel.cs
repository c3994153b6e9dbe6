/*
 * Read-only row view model for one submission. Date and time are converted from UTC to local time
 * and formatted with the current culture's short patterns on each read.
 */
using Zenrovio.Shared.Framework.MVVM;

namespace ProFit.Framework.UnhandledExceptions.ReportAProblem;

public class ReportAProblemSubmissionViewModel : PropertyChangedViewModel
{
    private readonly ReportAProblemSubmissionModel _model;

    public ReportAProblemSubmissionViewModel(ReportAProblemSubmissionModel model)
    {
        _model = model;
    }

    public string? RetrievalCode => _model.RetrievalCode;

    public string Date => _model.SubmissionTimestampUtc.ToLocalTime().ToShortDateString();

    public string Time => _model.SubmissionTimestampUtc.ToLocalTime().ToShortTimeString();

    public string? Description => _model.Description;
}
