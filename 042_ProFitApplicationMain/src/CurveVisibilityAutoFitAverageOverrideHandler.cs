/*
 * Reports the average curve visible only while the active view is AutoFit and the handler was not
 * created for the fitting report; every other curve is reported hidden. It tracks that condition
 * through the application's ViewChanged event and raises VisibleChanged only when the result
 * flips. When it is registered as OverridingTrueOnly, the manager ORs these values, so this
 * handler can force the average curve on in AutoFit without affecting the other curves.
 */
using ProFit.Application.MVC;

namespace ProFit.Application.Main
{
    /// <summary>
    /// Show the average curve in autofit, unless we are on the fitting report.
    /// Only its AverageVisible value can be true.
    /// </summary>
    public class CurveVisibilityAutoFitAverageOverrideHandler : CurveVisibilityHandler
    {
        private readonly bool _onFittingReport;
        /// <summary>
        /// Starts false, so the constructor's assignment raises VisibleChanged only when the
        /// starting view is already AutoFit, and no one can be subscribed yet at that point.
        /// </summary>
        private bool _isAutoFitActiveView;

        public CurveVisibilityAutoFitAverageOverrideHandler(bool isFittingReport)
        {
            _onFittingReport = isFittingReport;
            AppController.Instance.ViewChanged += Instance_ViewChanged;
            IsAutoFitActiveView = !_onFittingReport && AppController.Instance.ActiveView.IsViewType(FittingViewType.AutoFit);
        }

        private void Instance_ViewChanged(object sender, ViewChangedEventArgs e)
        {
            // Reads the new view from the event args rather than from ActiveView. A fitting-report
            // handler stays false whatever the view is.
            IsAutoFitActiveView = !_onFittingReport && e.NewView.IsViewType(FittingViewType.AutoFit);
        }

        private bool IsAutoFitActiveView
        {
            get
            {
                return _isAutoFitActiveView;
            }
            set
            {
                // Comparing first avoids raising VisibleChanged, and the manager's full refresh
                // that follows it, when the view moves between two views that are not AutoFit.
                if (_isAutoFitActiveView != value)
                {
                    _isAutoFitActiveView = value;
                    FireVisibleChanged();
                }
            }
        }

        public override bool LoudVisible
        {
            get { return false; }
        }
        public override bool SoftVisible
        {
            get { return false; }
        }
        public override bool AverageVisible
        {
            get { return IsAutoFitActiveView; }
        }
        public override bool MaxOutputVisible
        {
            get { return false; }
        }
        public override bool ThresholdVisible
        {
            get { return false; }
        }

        public override bool MulticurveInputStimulusVisible
        {
            get { return false; }
        }

        public override void Dispose()
        {
            AppController.Instance.ViewChanged -= Instance_ViewChanged;
        }
    }
}
