/*
 * Derives visibility from two mediator flags, input stimulus and multicurve. With input stimulus
 * on and multicurve off, loud, soft and average are reported visible. With both on, only the
 * multicurve input stimulus curve is reported visible, and with input stimulus off, none is. Max
 * output and threshold are always hidden, and a change to either flag raises VisibleChanged
 * through one shared method.
 */
using System;

namespace ProFit.Application.Main
{
    /// <summary>
    /// Only respond if specifically needed and we are showing the multicurve
    /// </summary>
    public class CurveVisibilityInputStimulusVisibilityHandler : CurveVisibilityHandler
    {
        private readonly GraphDisplayModeMediator _GraphDisplayModeMediator;

        private CurveVisibilityInputStimulusVisibilityHandler()
        {

        }

        public CurveVisibilityInputStimulusVisibilityHandler(GraphDisplayModeMediator graphDisplayModeMediator)
        {
            this._GraphDisplayModeMediator = graphDisplayModeMediator;
            // Both events go to the same method because every getter depends on both flags;
            // Dispose removes the pair together.
            this._GraphDisplayModeMediator.ShowingMultiCurveChanged += this.MultiCurveOrInputStimulusChanged;
            this._GraphDisplayModeMediator.ShowingInputStimulusChanged += this.MultiCurveOrInputStimulusChanged;
        }

        public override bool LoudVisible
        {
            // Example: ShowingInputStimulus true and ShowingMultiCurve false gives true && true,
            // so the curve is visible. Setting ShowingMultiCurve to true makes this false and
            // turns MulticurveInputStimulusVisible true instead, so the two sets are never
            // reported visible together.
            get { return this._GraphDisplayModeMediator.ShowingInputStimulus && !this._GraphDisplayModeMediator.ShowingMultiCurve; }
        }
        public override bool SoftVisible
        {
            get { return this._GraphDisplayModeMediator.ShowingInputStimulus && !this._GraphDisplayModeMediator.ShowingMultiCurve; }
        }
        public override bool AverageVisible
        {
            get { return this._GraphDisplayModeMediator.ShowingInputStimulus && !this._GraphDisplayModeMediator.ShowingMultiCurve; }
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
            get { return this._GraphDisplayModeMediator.ShowingInputStimulus && this._GraphDisplayModeMediator.ShowingMultiCurve; }
        }

        private void MultiCurveOrInputStimulusChanged(object sender, EventArgs e)
        {
            this.FireVisibleChanged();
        }

        public override void Dispose()
        {
            this._GraphDisplayModeMediator.ShowingMultiCurveChanged -= this.MultiCurveOrInputStimulusChanged;
            this._GraphDisplayModeMediator.ShowingInputStimulusChanged -= this.MultiCurveOrInputStimulusChanged;
        }
    }
}
