using System.Windows;
using System.Windows.Controls;

namespace ProFit.Application.FittingViews.Graphing
{
    public class GraphItemsPanel : Panel
    {
        private Size sizeZero = new Size(0, 0);

        /// <summary>
        /// Children are sized only inside an outer GraphControl; elsewhere they are never measured.
        /// </summary>
        protected override Size MeasureOverride(Size constraint)
        {
            GraphControl graphControl = GraphControl.FindOuterGraphControl(this);

            //  if the parent of this element is an outer GraphControl, the element may need to be changed.
            if (graphControl != null)
            {
                foreach (UIElement child in this.InternalChildren)
                {
                    if (child is FrameworkElement)
                    {
                        FrameworkElement fe = child as FrameworkElement;

                        // prepare the object to layout
                        graphControl.ProcessWidthAndHeight(fe);

                        // This is probably being overkill, but we may want different Measure functionality.
                        fe.Measure(constraint);
                    }
                }
            }

            // if the constraint size is emply, return a size of zero.. otherwise, return the constraint size.
            if ((double.IsPositiveInfinity(constraint.Width)) || (double.IsPositiveInfinity(constraint.Height)))
            {
                // Under an unbounded constraint, such as in a ScrollViewer or StackPanel, zero is
                // reported, since the constraint cannot be returned as a desired size.
                return sizeZero;
            }

            return constraint;
        }

        protected override Size ArrangeOverride(Size finalSize)
        {
            GraphControl graphControl = GraphControl.FindOuterGraphControl(this);

            // if the parent of this element is an outer GraphControl, do the actual layout.
            if (graphControl != null)
            {
                foreach (UIElement child in this.InternalChildren)
                {
                    FrameworkElement curveAdjustmentControl = child as FrameworkElement;

                    if (curveAdjustmentControl != null)
                    {
                        // Each child's position and size come from the graph's value-to-pixel
                        // layout, not from the panel's own flow.
                        child.Arrange(graphControl.CalculateLayoutBounds(curveAdjustmentControl, child.DesiredSize));
                    }
                }
            }

            // return the original size... a Panel must ALWAYS return the original size.
            return finalSize;
        }
    }
}
