/*
 * Hides the loud, soft and average curves whenever the graph display mode mediator reports a
 * multicurve display, and never shows the max output, threshold or multicurve input stimulus
 * curves. The constructor subscribes to the mediator's ShowingMultiCurveChanged event. Each change
 * is passed on as FireVisibleChanged, so the owner reads the properties again. Dispose removes
 * that subscription.
 */
using System;

namespace ProFit.Application.Main
{
using ProFit.Application.MVC;
using ProFit.Application.GlobalViews;
    public class CurveVisibilityMultiCurveHandler : CurveVisibilityHandler
    {
        #region Fields

        private readonly GraphDisplayModeMediator _GraphDisplayModeMediator;

        #endregion

        #region Construction / Initialization / Destruction

        /// <summary>
        /// Leaves the mediator null, so only the constructor that takes a mediator gives a usable
        /// handler.
        /// </summary>
        private CurveVisibilityMultiCurveHandler()
        { }

        public CurveVisibilityMultiCurveHandler(GraphDisplayModeMediator graphDisplayModeMediator)
        {
            _GraphDisplayModeMediator = graphDisplayModeMediator;

            // This subscription pairs with the removal in Dispose. Until Dispose runs, the
            // mediator's event keeps this handler reachable.
            _GraphDisplayModeMediator.ShowingMultiCurveChanged += GraphDisplayModeMediator_ShowingMultiCurveChanged;
        }

        #endregion

        #region IVisibilityOverride members

        // If not ShowingMultiCurve, then the soft, loud, and average curves are visible
        public override bool LoudVisible
        {
            get
            {
                // Example: when ShowingMultiCurve is true, loud, soft and average all return
                // false.
                return !_GraphDisplayModeMediator.ShowingMultiCurve;
            }
        }
        public override bool SoftVisible
        {
            get
            {
                return !_GraphDisplayModeMediator.ShowingMultiCurve;
            }
        }
        public override bool AverageVisible
        {
            get
            {
                return !_GraphDisplayModeMediator.ShowingMultiCurve;
            }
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

        #endregion

        #region Event handling

        private void GraphDisplayModeMediator_ShowingMultiCurveChanged(object sender, EventArgs e)
        {
            this.FireVisibleChanged();
        }

        #endregion

        #region IDisposable members

        public override void Dispose()
        {
            // A new delegate over the same instance and method equals the one added as a method
            // group, so this removal matches it.
            _GraphDisplayModeMediator.ShowingMultiCurveChanged -=
                new EventHandler(this.GraphDisplayModeMediator_ShowingMultiCurveChanged);
        }

        #endregion
    }
}
