/*
 * Pairs a header with a fitting graph view model for a full-page report graph and forwards
 * activation changes to that graph view model.
 */
using Zenrovio.Shared.Framework.MVVM;
using ProFit.Controls.General.WPF;
using ProFit.Application.FittingViews.FittingGraphs;


namespace ProFit.Application.FittingViews.Reports.FittingReport;

public class FittingReportFullPageGraphViewModel : ViewModelBase
{
    #region Constructors (1)

    public FittingReportFullPageGraphViewModel(string header, FittingGraphViewModel fittingGraphViewModel) : base(null)
    {
            Header = header;
            FittingGraphViewModel = fittingGraphViewModel;
    }

    #endregion Constructors

    #region Properties (2)

    public string Header { get; init; }

    public FittingGraphViewModel FittingGraphViewModel { get; init; }

    #endregion Properties

    #region Methods (2)

    // Protected Methods (1) 

    protected override void SetActive()
    {
            // Runs base activation first, then activates the graph and its vertical axis range and
            // runs CenterCurves, so the curves are recentered each time the page becomes active.
            base.SetActive();
            this.FittingGraphViewModel.IsActive = true;
            this.FittingGraphViewModel.VerticalAxisRange.IsActive = true;
            this.FittingGraphViewModel.VerticalAxisRange.CenterCurves.Execute(null);
    }

        protected override void SetInactive()
        {
            // Deactivation resets only the graph's IsActive; the vertical axis range stays active.
            base.SetInactive();
            this.FittingGraphViewModel.IsActive = false;
        }

    #endregion Methods
}
