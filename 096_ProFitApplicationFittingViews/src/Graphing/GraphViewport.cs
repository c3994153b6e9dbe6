/*
 * Hosts exactly one GraphPanel, sized to the GraphControl's graph area in pixels rather than to
 * the space offered, and placed at the origin. Any other child type throws
 * InvalidOperationException during measure or arrange. The viewport reports the offered constraint
 * and final size as its own, and clips only when ClipToBounds is set.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace ProFit.Application.FittingViews.Graphing
{
    internal class GraphViewport : Panel
    {
        private GraphControl _graphControl;
        private GraphPanel _graphPanel;

        internal GraphViewport(GraphControl graphControl, GraphPanel innerPanel)
        {
            _graphControl = graphControl;
            _graphPanel = innerPanel;
            Children.Add(_graphPanel);
        }

        #region Layout
        protected override Size MeasureOverride(Size constraint)
        {
            // The panel is measured at GraphWidthPix by GraphHeightPix, even when the viewport is
            // smaller. With clipping on, whatever does not fit is cut off at the viewport's
            // bounds.
            Size panelSize = new Size(_graphControl.GraphWidthPix, _graphControl.GraphHeightPix);
            foreach (UIElement child in InternalChildren)
            {
                if (child is GraphPanel)
                {
                    child.Measure(panelSize);
                }
                else
                {
                    throw new System.InvalidOperationException("Should not contain a child element other than GraphPanel");
                }
            }
            return constraint;
        }

        protected override Size ArrangeOverride(Size finalSize)
        {
            // Arranged at (0,0) with the graph area's size, so panel coordinates begin at the
            // viewport's top-left corner.
            Rect graphSize = new Rect(0, 0, _graphControl.GraphWidthPix, _graphControl.GraphHeightPix);
            foreach (UIElement child in InternalChildren)
            {
                if (child is GraphPanel)
                {
                    child.Arrange(graphSize);
                }
                else
                {
                    throw new System.InvalidOperationException("Should not contain a child element other than GraphPanel");
                }
            }
            return finalSize;
        }
        #endregion

        #region Clipping
        protected override Geometry GetLayoutClip(Size layoutSlotSize)
        {
            if (this.ClipToBounds == false)
            {
                return null;
            }
            return base.GetLayoutClip(layoutSlotSize);
        }
        #endregion
    }

}
