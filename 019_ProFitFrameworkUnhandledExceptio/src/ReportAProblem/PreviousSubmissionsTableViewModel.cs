/*
 * Keeps a list of row view models that mirrors the model's submissions, newest first, and rebuilds
 * it whenever the model raises Updated. The subscription is made in the constructor and removed in
 * Dispose.
 */
using Shared.Framework.MVVM;
using Zenrovio.Shared.Framework.MVVM;
using ProFit.Framework.Configuration;
using ProFit.Resources.GlobalResources;
using System.Collections.Generic;
using System.Linq;

namespace ProFit.Framework.UnhandledExceptions.ReportAProblem;

public class PreviousSubmissionsTableViewModel : BaseNotifyPropertyChanged, IDisposable
{
    private readonly ReportAProblemModel _model;

    private readonly ObservableCollectionEx<ReportAProblemSubmissionViewModel> _submissionViewModels = new ObservableCollectionEx<ReportAProblemSubmissionViewModel>();

    public PreviousSubmissionsTableViewModel(ReportAProblemModel model, IReportAProblemDataProvider dataProvider)
    {
        ArgumentNullException.ThrowIfNull(model);
        _model = model;
        DataProvider = dataProvider;
        _model.Updated += OnModelUpdated;
        RefreshSubmissions();
    }

    public IReportAProblemDataProvider DataProvider { get; init; }

    public IEnumerable<ReportAProblemSubmissionViewModel> Submissions => _submissionViewModels;

    private void RefreshSubmissions()
    {
        // Notification is suppressed while the list is cleared and refilled, then switched back on
        // afterwards.
        _submissionViewModels.SupressNotification = true;
        _submissionViewModels.Clear();
        
        // Sorting by timestamp gives newest-first order no matter what order the model stores.
        foreach (var submission in _model.Submissions.OrderByDescending(x => x.SubmissionTimestampUtc))
        {
            _submissionViewModels.Add(new ReportAProblemSubmissionViewModel(submission));
        }

        _submissionViewModels.SupressNotification = false;
    }

    private void OnModelUpdated(object? sender, EventArgs e) => RefreshSubmissions();

    #region IDisposable

    public void Dispose()
    {
        _model.Updated -= OnModelUpdated;
    }

    #endregion
}
