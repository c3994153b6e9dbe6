/*
 * Draws a semi-transparent rectangle over the adorned element to show a drag-selection area
 * running from a start point to a moving end point. The caller sets StartPoint, then passes each
 * new end point to Update. Update invalidates arrangement, and ArrangeOverride then places the
 * single rectangle child at LassoBounds.
 */
using System;
using System.Windows;
using System.Windows.Documents;
using System.Windows.Media;
using System.Windows.Shapes;

namespace ProFit.Application.FittingViews.SessionNotes
{
    public class LassoAdorner : Adorner
    {
        // Be sure to call the base class constructor.
        public LassoAdorner(UIElement adornedElement)
            : base(adornedElement)
        {
            Brush rectangleBrush = (Brush)System.Windows.Application.Current.Resources["blue10Brush"];
            // Cloning gives a modifiable copy, so lowering its opacity leaves the shared
            // application resource untouched; setting Opacity on a frozen resource would throw.
            rectangleBrush = rectangleBrush.Clone();
            rectangleBrush.Opacity = .3;
            _rectangle = new Rectangle
            {
                Stroke = (Brush)System.Windows.Application.Current.Resources["blue20Brush"],
                StrokeThickness = 1,
                Fill = rectangleBrush
            };
            // Make the lasso transparent to mouse events. Without this setting, the LassoAdorner would be
            // the hit test result from mouse operations, and everything would be a mess.
            _rectangle.IsHitTestVisible = false;
            // AddVisualChild, together with VisualChildrenCount and GetVisualChild, is what makes
            // WPF render the rectangle.
            AddVisualChild(_rectangle);
        }

        protected override int VisualChildrenCount
        {
            get { return 1; }
        }

        protected override Visual GetVisualChild(int index)
        {
            // The index is ignored because the rectangle is the only child.
            return _rectangle;
        }

        public Point StartPoint { get; set; }

        public Point EndPoint { get; set; }

        public Rect LassoBounds
        {
            get
            {
                // Normalizes the two points, so dragging up or left still gives a non-negative
                // size: start (50,40) and end (10,70) give Rect(10,40,40,30).
                return new Rect(Math.Min(StartPoint.X,EndPoint.X), Math.Min(StartPoint.Y,EndPoint.Y),
                    Math.Abs(StartPoint.X - EndPoint.X), Math.Abs(StartPoint.Y - EndPoint.Y));
            }
        }


        protected override Size ArrangeOverride(Size finalSize)
        {
            _rectangle.Arrange(LassoBounds);
            return finalSize;
        }

        public void Update(Point endPoint)
        {
            EndPoint = endPoint;
            // Only the end point moves; the arrange pass that follows re-reads LassoBounds.
            InvalidateArrange();
        }

        private readonly Rectangle _rectangle;
    }
}
