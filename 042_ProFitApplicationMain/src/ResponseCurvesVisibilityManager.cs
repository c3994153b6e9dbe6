/*
 * Controls the SPL graph's response curves. The voting rules come from
 * ResponseVisibilityManagerBase, and this class writes the loud, soft, average and max output
 * results to an updates client. It also keeps a separate adjustment handler whose values set the
 * curve symbols directly, outside the voting. It listens for application view changes so that the
 * memory-enabled rule can be switched off while a streaming view is shown. Subscriptions made in
 * the constructor are removed in Dispose before the base cleanup.
 */
using System;

namespace ProFit.Application.Main
{
    using ProFit.Application.MVC;
    using ProFit.Application.FittingViews.FittingGraphs;
    using ProFit.Application.FittingViews;

    /// <summary>
    /// Implementation of CurvesVisibilityManager for SPL fitting graph response curves.
    /// </summary>
    public class ResponseCurvesVisibilityManager 
        : ResponseVisibilityManagerBase, IResponseCurvesVisibilityManager
    {
        #region Fields

        private IResponseCurvesVisibilityUpdatesClient _updatesClient;

        /// <summary>
        /// Never passed to AddHandler. RefreshSymbolVisibility reads its loud, soft, average and
        /// max output values straight into the symbol setters.
        /// </summary>
        private AdjustmentVisiblityHandler m_AdjustmentVisiblityHandler;

        #endregion

        #region Construction / Initialization / Destruction

        /// <summary>
        /// The base constructor has already built the rules when this body starts. RunAllHandlers
        /// is called only at the end, after _updatesClient and the adjustment handler exist,
        /// because the setters and the symbol refresh use both.
        /// </summary>
        public ResponseCurvesVisibilityManager(
            IResponseCurvesVisibilityUpdatesClient updatesClient,
            FittingModel fittingState,
            ProFitFittingController fittingController,
            SideContext sideContext, bool onFittingReport)
            : base(fittingState, fittingController, sideContext, onFittingReport)
        {
            _updatesClient = updatesClient;

            m_AdjustmentVisiblityHandler = 
                new AdjustmentVisiblityHandler(fittingController.RealTimePresentationMediator);
            m_AdjustmentVisiblityHandler.VisibleChanged +=
                this.AdjustmentVisiblityHandler_VisibleChanged;

            AppController.Instance.ViewChanged +=
                this.OnViewChanged;

            RunAllHandlers();
        }

        public override void Dispose()
        {
            AppController.Instance.ViewChanged -=
                this.OnViewChanged;

            m_AdjustmentVisiblityHandler.VisibleChanged -=
                this.AdjustmentVisiblityHandler_VisibleChanged;
            // Disposed here because this class created it and it is not one of the base's
            // registered handlers.
            m_AdjustmentVisiblityHandler.Dispose();

            base.Dispose();
        }

        #endregion
        #region Implementation of CurvesVisibilityManager

        protected override bool LoudCurveVisible
        {
            set
            {
                _updatesClient.SetLoudVisibility(value);
            }
        }

        protected override bool SoftCurveVisible
        {
            set
            {
                _updatesClient.SetSoftVisibility(value);
            }
        }

        protected override bool AverageCurveVisible
        {
            set
            {
                _updatesClient.SetAverageVisibility(value);
            }
        }

        protected override bool MaxOutputCurveVisible
        {
            set
            {
                _updatesClient.SetMaxOutputVisibility(value);
            }
        }

        #endregion
        #region Public members

        /// <summary>
        /// Refreshes the visibility of the response curves.
        /// </summary>
        public override void RefreshVisibility()
        {
            base.RefreshVisibility();
            // The symbols are refreshed after the curves, so one call updates both the lines and
            // their markers.
            RefreshSymbolVisibility();
        }

        #endregion

        #region Event handling

        private void OnViewChanged(object sender, ViewChangedEventArgs e)
        {
            bool oldViewWasStreamingView =
                    e.OldView is IFittingView &&
                    ((IFittingView)e.OldView).ViewType.IsStreamingView();

            bool newViewIsStreamingView =
                    e.NewView is IFittingView &&
                    ((IFittingView)e.NewView).ViewType.IsStreamingView();

            // Retrieve the curve visibility state from the ResponseCurvesVisibilityManager
            // so that it can be restored when not switching from a streaming view.
            CurveVisibilityHandler cv =
                this.GetHandler(typeof(CurveVisibilityMemoryEnabledHandler));

            // && binds tighter than ||, so this returns when neither view is streaming or when no
            // memory-enabled handler is registered. A switch from one streaming view to another
            // passes on, changes no handler type and only refreshes.
            if (!oldViewWasStreamingView && !newViewIsStreamingView || cv == null)
            {
                return;
            }

            if (!oldViewWasStreamingView & newViewIsStreamingView)
            {
                // Example: moving from a chart view to a streaming view marks the memory-enabled
                // handler Disabled. Moving back to a non-streaming view restores SimpleVote.
                cv.HandlerType = CurvesVisibilityManager.VisibilityHandlerType.Disabled;
            }
            else if (oldViewWasStreamingView && !newViewIsStreamingView)
            {
                cv.HandlerType = CurvesVisibilityManager.VisibilityHandlerType.SimpleVote;
            }

            // Refreshes now, so the changed handler type takes effect without waiting for another
            // handler event.
            this.RefreshVisibility();
        }

        private void AdjustmentVisiblityHandler_VisibleChanged(object sender, EventArgs e)
        {
            // An adjustment change affects only the symbols, so the curve rules are not run again.
            RefreshSymbolVisibility();
        }

        private void RefreshSymbolVisibility()
        {
            // Each symbol setting comes from the matching adjustment property, not from the voted
            // curve result.
            _updatesClient.SetSoftCurveSymbolsVisibility(
                m_AdjustmentVisiblityHandler.SoftVisible);
            _updatesClient.SetAverageCurveSymbolsVisibility(
                m_AdjustmentVisiblityHandler.AverageVisible);
            _updatesClient.SetLoudCurveSymbolsVisibility(
                m_AdjustmentVisiblityHandler.LoudVisible);
            _updatesClient.SetMaxOutputCurveSymbolsVisibility(
                m_AdjustmentVisiblityHandler.MaxOutputVisible);
        }

        #endregion
    }
}
