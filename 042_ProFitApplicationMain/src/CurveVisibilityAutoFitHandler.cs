/*
 * Hides the loud and soft curves while the active view is AutoFit, unless the handler belongs to
 * the fitting report, and reports every other curve visible. The AutoFit flag is computed in the
 * constructor from the current view and then updated from the application's ViewChanged event.
 * VisibleChanged is raised only when the flag actually changes. Because its other values are
 * constant true, under SimpleVote it can take part only in hiding loud and soft.
 */
using ProFit.Application.MVC;
using System.Diagnostics.CodeAnalysis;

namespace ProFit.Application.Main
{
    /// <summary>
    /// Determine curves visiblity for AutoFit.  Loud and soft curves are off
    /// while we are on the AutoFit presentation.
    /// </summary>
    public class CurveVisibilityAutoFitHandler : CurveVisibilityHandler
    {
        private readonly bool _onFittingReport;
        private bool _isAutoFitActiveView;

        public CurveVisibilityAutoFitHandler(bool isFittingReport)
        {
            _onFittingReport = isFittingReport;

            AppController.Instance.ViewChanged += Instance_ViewChanged;
            // With isFittingReport true the flag is forced to false, so loud and soft stay visible
            // on the report even when AutoFit is the active view.
            this.IsAutoFitActiveView = !_onFittingReport && AppController.Instance.ActiveView.IsViewType(FittingViewType.AutoFit);
        }

        private void Instance_ViewChanged(object sender, ViewChangedEventArgs e)
        {
            this.IsAutoFitActiveView = !_onFittingReport && e.NewView.IsViewType(FittingViewType.AutoFit);
        }

        private bool IsAutoFitActiveView
        {
            get
            {
                return this._isAutoFitActiveView;
            }
            set
            {
                if (this._isAutoFitActiveView != value)
                {
                    this._isAutoFitActiveView = value;
                    this.FireVisibleChanged();
                }
            }
        }

        public override bool LoudVisible
        {
            get
            {
                // Example: with the AutoFit view active the flag is true, so false is returned and
                // loud is hidden; leaving AutoFit flips the flag back and raises VisibleChanged.
                return !IsAutoFitActiveView;
            }
        }
        public override bool SoftVisible
        {
            get
            {
                return !IsAutoFitActiveView;
            }
        }
        public override bool AverageVisible
        {
            get { return true; }
        }
        public override bool MaxOutputVisible
        {
            get { return true; }
        }
        public override bool ThresholdVisible
        {
            get { return true; }
        }

        public override bool MulticurveInputStimulusVisible
        {
            get { return true; }
        }

        public override void Dispose()
        {
            // Uses the same method group, so this removes the constructor's subscription; without
            // it the static AppController would keep this handler alive.
            AppController.Instance.ViewChanged -= Instance_ViewChanged;
        }
    }
}
