/*
 * Lays out each child at the bounds the owning GraphControl calculates for it, letting the
 * GraphControl process the child's width and height before the child is measured. The panel
 * reports the full constraint and final size as its own size. It clips only when ClipToBounds is
 * set. The scrollable, clippable and z-order values are only stored and exposed within the
 * assembly.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace ProFit.Application.FittingViews.Graphing
{
    public class GraphPanel : Panel
    {
        private bool _isScrollable;
        private bool _isClippable;
        private int _panelZOrder;
        private GraphControl _graphControl;

        #region Properties
        internal bool IsScrollable
        {
            get { return _isScrollable; }
        }
        internal bool IsClippable
        {
            get { return _isClippable; }
        }
        internal int PanelZOrder
        {
            get { return _panelZOrder; }
        }
        #endregion
        
        #region Constructors
        public GraphPanel(GraphControl graphControl, bool isScrollable, bool isClippable, int panelZOrder)
        {
            _graphControl = graphControl;
            _isScrollable = isScrollable;
            _isClippable = isClippable;
            _panelZOrder = panelZOrder;
		}
        #endregion

        #region Measure & Arrange
        protected override Size MeasureOverride(Size constraint)
        {
            foreach (UIElement child in this.InternalChildren)
            {
                if (child is FrameworkElement)
                {
                    FrameworkElement fe = child as FrameworkElement;

                    // This runs before Measure, so any change it makes to the child's size is in
                    // place when the child is measured.
                    _graphControl.ProcessWidthAndHeight(fe);
                    fe.Measure(constraint);
                }
            }
            return constraint;
        }

        protected override Size ArrangeOverride(Size finalSize)
        {
            foreach (UIElement child in this.InternalChildren)
            {
                if (child is FrameworkElement)
                {
                    FrameworkElement fe = (FrameworkElement)child;

                    // CalculateLayoutBounds works from the child's DesiredSize, which is set by
                    // the Measure pass above.
                    fe.Arrange(_graphControl.CalculateLayoutBounds(fe, fe.DesiredSize));
                }
            }
            return finalSize;
        }
        #endregion

        #region Clipping
        protected override Geometry GetLayoutClip(Size layoutSlotSize)
        {
            // Returning null removes the default layout clip, so children placed outside the slot
            // stay visible unless ClipToBounds is on.
            if (this.ClipToBounds == false)
            {
                return null;
            }
            return base.GetLayoutClip(layoutSlotSize);
        }
        #endregion
    }
}
