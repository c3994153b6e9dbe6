/*
 * Hosts one child element as the adorner's only visual child, measured to its desired size and
 * arranged at the adorner's origin. The offset never takes part in layout: GetDesiredTransform
 * adds a translation by the stored offsets after the layer's own transform. Each offset setter
 * asks the parent AdornerLayer to update, and the layer then reads that transform again.
 */
using System.Windows;
using System.Windows.Documents;
using System.Windows.Media;

namespace ProFit.Application.FittingViews.General
{
    /// <summary>
    /// Adorner that shows one element over the adorned element, placed at OffsetLeft/OffsetTop from
    /// the adorned element's top-left corner (the table and sound manager put their up/down control on it).
    /// </summary>
    public class UIElementAdorner<T> : Adorner where T : UIElement
    {
        private double _offsetLeft;
        private double _offsetTop;

        public UIElementAdorner(UIElement adornedElement, T child)
            : base(adornedElement)
        {
            Child = child;
            AddVisualChild(child);
        }

        public T Child { get; }

        public double OffsetLeft
        {
            get => _offsetLeft;
            set { _offsetLeft = value; UpdatePosition(); }
        }

        public double OffsetTop
        {
            get => _offsetTop;
            set { _offsetTop = value; UpdatePosition(); }
        }

        protected override int VisualChildrenCount => 1;

        protected override Visual GetVisualChild(int index) => Child;

        protected override Size MeasureOverride(Size constraint)
        {
            Child.Measure(constraint);
            return Child.DesiredSize;
        }

        protected override Size ArrangeOverride(Size finalSize)
        {
            // The child is placed at (0,0) at its desired size; moving it is done only by the
            // transform.
            Child.Arrange(new Rect(Child.DesiredSize));
            return finalSize;
        }

        public override GeneralTransform GetDesiredTransform(GeneralTransform transform)
        {
            var result = new GeneralTransformGroup();
            result.Children.Add(base.GetDesiredTransform(transform));
            result.Children.Add(new TranslateTransform(_offsetLeft, _offsetTop));
            return result;
        }

        /// <summary>
        /// Does nothing until the adorner sits in an AdornerLayer; once it does, the layer uses the
        /// stored offsets when it first asks for the transform.
        /// </summary>
        private void UpdatePosition()
        {
            (Parent as AdornerLayer)?.Update(AdornedElement);
        }
    }
}
