/*
 * Abstract base for a report-a-problem step view model: it holds the shared ReportAProblemModel
 * and data provider, relays the model's Updated event to the overridable OnModelUpdated, lets
 * subclasses raise RequestNextStep, and detaches from the model in Dispose.
 */
namespace ProFit.Framework.UnhandledExceptions.ReportAProblem;

using System;

public abstract class BaseReportAProblemStepViewModel : Shared.Framework.MVVM.BaseNotifyDataErrorInfo, IDisposable
{
    public abstract ReportAProblemStep Step { get; }

#pragma warning disable IDE0060 // Remove unused parameter
    public event Action RequestNextStep;
#pragma warning restore IDE0060 // Remove unused parameter

    public BaseReportAProblemStepViewModel(ReportAProblemModel model, IReportAProblemDataProvider dataProvider)
    {
        ArgumentNullException.ThrowIfNull(model);
        ArgumentNullException.ThrowIfNull(dataProvider);

        _model = model;
        DataProvider = dataProvider;

        _model.Updated += OnModelUpdated;
    }

    public IReportAProblemDataProvider DataProvider { get; init; }

    protected readonly ReportAProblemModel _model;

    protected virtual void OnModelUpdated(object sender, EventArgs e)
    {
    }

    protected void OnRequestNextStep()
    {
        RequestNextStep?.Invoke();
    }

    protected override void ValidateProperty(string propertyName)
    {
    }

    public virtual void Dispose()
    {
        // Without this unsubscribe, the model's Updated event keeps a reference to this step.
        _model.Updated -= OnModelUpdated;
    }
}
