/*
 * Immutable pair of message text and severity for one detected-aid issue, set only by the
 * constructor.
 */
using Zenrovio.Shared.Framework.MVVM;

namespace ProFit.Application.GlobalViews.Toast.ViewModels;

public class DetectedIssueViewModel : PropertyChangedViewModel, IDetectedIssue
{
    public DetectedIssueViewModel(string details, IssueType type)
    {
        Details = details;
        Type = type;
    }

    public string Details { get; private set; }

    public IssueType Type { get; private set; }
}
