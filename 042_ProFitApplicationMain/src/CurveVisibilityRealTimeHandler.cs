namespace ProFit.Application.Main
{
using ProFit.Application.MVC;
using ProFit.Application.Main.RealTimeCapture;
using ProFit.Application.FittingLogicCore;
using ProFit.Framework.Preferences.UserPreferencesLogicCore;

    /// <summary>
    /// Inherits from CurveVisibilityUserPreferencesHandler, real time screen can override overall
    /// visibilty with internal state
    /// </summary>
    public class CurveVisibilityRealTimeHandler : CurveVisibilityUserPreferencesHandler
    {
        #region Fields

        /// <summary>
        /// Derived preference handler; the real-time view can narrow the preference votes, but only
        /// outside fitting reports.
        /// </summary>
        private readonly RealTimePresentationMediator _RealTimePresentationMediator;
        private readonly bool _onFittingReport;

        #endregion Fields

        #region Construction / Initialization / Destruction

        public CurveVisibilityRealTimeHandler(
            RealTimePresentationMediator realTimePresentationMediator,
            IFittingInstrument fi,
            bool onFittingReport)
            : base(fi)
        {
            _RealTimePresentationMediator = realTimePresentationMediator;
            _RealTimePresentationMediator.RealTimeViewPresentedChanged += RealTimePresentationManager_RealTimeViewPresentedChanged;
            _RealTimePresentationMediator.RealTimeDisplayManager.SoundViewDisplayOptionsChanged +=
                this.RealTimeDisplayManager_SoundViewDisplayOptionsChanged;

            // When true, reports ignore the live real-time display options and use only the saved
            // preferences.
            _onFittingReport = onFittingReport;
        }

        #endregion

        #region IVisibilityHandler members

        // If in the REAL TIME view, show loud curve only if the show loud target options is selected
        public override bool LoudVisible
        {
            get
            {
                if (_onFittingReport || !_RealTimePresentationMediator.IsRealTimeViewPresented)
                    return base.LoudVisible;
                // Inside the real-time view, both the display option and the preference must allow
                // the curve.
                return
                _RealTimePresentationMediator.RealTimeDisplayManager.ShowLoudTargetsAndResponseCurves
                && base.LoudVisible;
            }
        }

        // If in the REAL TIME view, show soft curve only if the show soft target options is selected
        public override bool SoftVisible
        {
            get
            {
                if (_onFittingReport || !_RealTimePresentationMediator.IsRealTimeViewPresented)
                    return base.SoftVisible;
                return
                _RealTimePresentationMediator.RealTimeDisplayManager.ShowSoftTargetsAndResponseCurves
                && base.SoftVisible;
            }
        }

        // If in the REAL TIME view, show average curve only if the show average target options is selected
        public override bool AverageVisible
        {
            get
            {
                if (_onFittingReport || !_RealTimePresentationMediator.IsRealTimeViewPresented)
                    return base.AverageVisible;
                return
                _RealTimePresentationMediator.RealTimeDisplayManager.ShowAverageTargetsAndResponseCurves
                && base.AverageVisible;
            }
        }

        // If in the REAL TIME view, show max output curve only if the show max output curve options is selected
        public override bool MaxOutputVisible
        {
            get
            {
                if (_onFittingReport || !_RealTimePresentationMediator.IsRealTimeViewPresented)
                    return base.MaxOutputVisible;
                // Max output and threshold use only the real-time option here, so inside the view
                // they can appear even when the preference hides them.
                return _RealTimePresentationMediator.RealTimeDisplayManager.ShowMaxOutputCurves;
            }
        }


        // If in the REAL TIME view, show threshold curve only if the show audiometric threshold option is selected
        public override bool ThresholdVisible
        {
            get
            {
                if (_onFittingReport || !_RealTimePresentationMediator.IsRealTimeViewPresented)
                    return base.ThresholdVisible;
                return 
                _RealTimePresentationMediator.RealTimeDisplayManager.ShowAudiometricThresholdCurves;
            }
        }


        // If it is in the REAL TIME view, show the multicurve input stimulus if the show average curve
        // is false, else show the average curve
        public override bool MulticurveInputStimulusVisible
        {
            get
            {
                // Unlike the other curves, this rule ignores the report flag, so a report made
                // while the real-time view is open still follows the live options.
                if (!_RealTimePresentationMediator.IsRealTimeViewPresented)
                    return base.MulticurveInputStimulusVisible; ;

                // The stimulus and the average curve are mutually exclusive: turning on the
                // average option hides the stimulus.
                return
                    !_RealTimePresentationMediator.RealTimeDisplayManager.
                        ShowAverageTargetsAndResponseCurves
                    && base.MulticurveInputStimulusVisible;
            }
        }

        #endregion Overrides of CurveVisibilityHandler

        #region Event handling

        /// <summary>
        /// Both the display options and entering or leaving the view can change the outcome, so
        /// both trigger a re-vote.
        /// </summary>
        private void RealTimeDisplayManager_SoundViewDisplayOptionsChanged(
            object sender, System.EventArgs e)
        {
            FireVisibleChanged();
        }

        private void RealTimePresentationManager_RealTimeViewPresentedChanged(object sender, System.EventArgs e)
        {
            FireVisibleChanged();
        }
        #endregion Event handling
    }
}
