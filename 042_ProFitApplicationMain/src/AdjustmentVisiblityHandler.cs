/*
 * Hides the loud, soft, average and max-output curves while the active view is the real-time view
 * and the real-time service is running, and reports them visible otherwise. It listens to the
 * application's view changes and to the mediator's running-state changes, and raises
 * VisibleChanged on either one, so a subscribed manager re-reads these properties. Threshold is
 * always reported visible and the multicurve input stimulus never is.
 */
using ProFit.Application.Main.RealTimeCapture;
using ProFit.Application.MVC;
using System;

namespace ProFit.Application.Main
{
    /// <summary>
    /// Stop the adjustment and original curves being visible at the same time.
    /// </summary>
    public class AdjustmentVisiblityHandler : CurveVisibilityHandler
    {
        /// <summary>
        /// Held so the getters can query RealTimeServiceIsRunning and so Dispose can unsubscribe
        /// from the same instance.
        /// </summary>
        RealTimePresentationMediator _RealTimePresentationMediator;

        public AdjustmentVisiblityHandler(RealTimePresentationMediator realTimePresentationMediator)
        {
            this._RealTimePresentationMediator = realTimePresentationMediator;
            // Both subscriptions are needed because the result depends on two inputs, and missing
            // either would leave the graph stale until the other fired. Dispose removes them,
            // since a subscription to the static AppController keeps this handler reachable.
            AppController.Instance.ViewChanged += new EventHandler<ViewChangedEventArgs>(AppController_ViewChanged);
            _RealTimePresentationMediator.RealTimeViewRunningChanged += new EventHandler(RealTimePresentationMediator_RealTimeViewRunningChanged);
        }

        public override bool LoudVisible
        {
            // Example: the RealTime view with the service running gives (true && true) == false,
            // so false and the curve is hidden; any other view, or a stopped service, gives true.
            // The same expression is repeated for soft, average and max output.
            get { return ((AppController.Instance.ActiveView.IsViewType(FittingViewType.RealTime)) && _RealTimePresentationMediator.RealTimeServiceIsRunning) == false; }
        }
        public override bool SoftVisible
        {
            get { return ((AppController.Instance.ActiveView.IsViewType(FittingViewType.RealTime)) && _RealTimePresentationMediator.RealTimeServiceIsRunning) == false; }
        }
        public override bool AverageVisible
        {
            get { return ((AppController.Instance.ActiveView.IsViewType(FittingViewType.RealTime)) && _RealTimePresentationMediator.RealTimeServiceIsRunning) == false; }
        }
        public override bool MaxOutputVisible
        {
            get { return ((AppController.Instance.ActiveView.IsViewType(FittingViewType.RealTime)) && _RealTimePresentationMediator.RealTimeServiceIsRunning) == false; }
        }
        public override bool ThresholdVisible
        {
            get { return true; }
        }

        public override bool MulticurveInputStimulusVisible
        {
            get { return false; }
        }

        private void AppController_ViewChanged(object sender, ViewChangedEventArgs e)
        {
            this.FireVisibleChanged();
        }

        private void RealTimePresentationMediator_RealTimeViewRunningChanged(object sender, EventArgs e)
        {
            this.FireVisibleChanged();
        }

        public override void Dispose()
        {
            // A new delegate wrapping the same method compares equal to the one that was added, so
            // this removal matches the constructor's subscription.
            AppController.Instance.ViewChanged -= new EventHandler<ViewChangedEventArgs>(AppController_ViewChanged);
            _RealTimePresentationMediator.RealTimeViewRunningChanged -= new EventHandler(RealTimePresentationMediator_RealTimeViewRunningChanged);
        }
    }
}
