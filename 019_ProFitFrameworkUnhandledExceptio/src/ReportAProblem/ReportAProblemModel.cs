/*
 * Holds the contact details and the list of submissions, and is serialized as versioned JSON. Add
 * inserts a new submission at the front, skipping one that is already present, and only then
 * raises Updated for listeners.
 */
using System.Collections.Generic;
using ProFit.Framework.Components.Json;

namespace ProFit.Framework.UnhandledExceptions.ReportAProblem;

/// <summary>
/// JSON model for Report a Problem.
/// </summary>
public class ReportAProblemModel : VersionedJsonSerializable<ReportAProblemModel>
{
    public event EventHandler? Updated;

    private readonly List<ReportAProblemSubmissionModel> _submissions = [];

    public override int Version => 1;

    public string? ContactName { get; set; }
    
    public string? ContactEmailOrPhoneNumber { get; set; }
    
    public string? AccountNumber { get; set; }

    public IReadOnlyList<ReportAProblemSubmissionModel> Submissions => _submissions;

    public void Add(ReportAProblemSubmissionModel submission)
    {
        // Contains uses reference equality because the submission type does not override Equals,
        // so only the very same instance is rejected.
        if (!_submissions.Contains(submission))
        {
            _submissions.Insert(0, submission);

            OnUpdated();
        }
    }
    
    private void OnUpdated()
    {
        Updated?.Invoke(this, EventArgs.Empty);
    }
}
