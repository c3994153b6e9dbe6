/*
 * Hides the max output and threshold curves while the graph display mode mediator reports that
 * gain is showing, and raises VisibleChanged whenever that mode changes. Loud, soft and average
 * are always reported visible and the multicurve input stimulus never is.
 */
using System;

namespace ProFit.Application.Main
{
    /// <summary>
    /// Turn off the Max Output and threshold curves when giving Gain output.
    /// </summary>
    public class CurveVisibilityGainOutputHandler : CurveVisibilityHandler
    {
        GraphDisplayModeMediator _GraphDisplayModeMediator;

        /// <summary>
        /// Private, so a handler can only be built with a mediator; the getters and Dispose use it
        /// without a null check.
        /// </summary>
        private CurveVisibilityGainOutputHandler()
        {

        }

        public CurveVisibilityGainOutputHandler(GraphDisplayModeMediator graphDisplayModeMediator)
        {
            _GraphDisplayModeMediator = graphDisplayModeMediator;
            _GraphDisplayModeMediator.ShowingGainChanged += new EventHandler(GraphDisplayModeMediator_ShowingGainChanged);
        }

        public override bool LoudVisible
        {
            get { return true; }
        }
        public override bool SoftVisible
        {
            get { return true; }
        }
        public override bool AverageVisible
        {
            get { return true; }
        }
        public override bool MaxOutputVisible
        {
            // Example: ShowingGain true gives false and hides max output; ShowingGain false gives
            // true. Threshold follows the same rule.
            get { return _GraphDisplayModeMediator.ShowingGain == false; }
        }
        public override bool ThresholdVisible
        {
            get { return _GraphDisplayModeMediator.ShowingGain == false; }
        }

        public override bool MulticurveInputStimulusVisible
        {
            get { return false; }
        }

        private void GraphDisplayModeMediator_ShowingGainChanged(object sender, EventArgs e)
        {
            FireVisibleChanged();
        }

        public override void Dispose()
        {
            _GraphDisplayModeMediator.ShowingGainChanged -= new EventHandler(GraphDisplayModeMediator_ShowingGainChanged);
        }
    }
}
