/*
 * Step view model for viewing earlier submissions. It adds nothing beyond holding the shared table
 * view model, which it requires to be non-null and disposes along with itself.
 */
namespace ProFit.Framework.UnhandledExceptions.ReportAProblem;

public class PreviousSubmissionsViewModel : BaseReportAProblemStepViewModel
{
    public PreviousSubmissionsViewModel(ReportAProblemModel model, IReportAProblemDataProvider dataProvider, PreviousSubmissionsTableViewModel previousSubmissionsTableViewModel) : base(model, dataProvider)
    {
        ArgumentNullException.ThrowIfNull(previousSubmissionsTableViewModel);
        PreviousSubmissionsTableViewModel = previousSubmissionsTableViewModel;
    }

    public override ReportAProblemStep Step => ReportAProblemStep.PreviousSubmissions;

    public PreviousSubmissionsTableViewModel PreviousSubmissionsTableViewModel { get; }

    public override void Dispose()
    {
        base.Dispose();
        PreviousSubmissionsTableViewModel.Dispose();
    }
}
