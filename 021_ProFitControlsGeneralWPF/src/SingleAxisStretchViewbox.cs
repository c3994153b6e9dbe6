using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace ProFit.Controls.General.WPF
{
    /// <summary>
    /// Viewbox that scales its child uniformly based on available width, capped so the scaled
    /// height still fits.
    /// </summary>
    public class SingleAxisStretchViewbox : Viewbox
    {
        #region StretchAxis
        public StretchAxis StretchAxis
        {
            get { return (StretchAxis)GetValue(StretchAxisProperty); }
            set { SetValue(StretchAxisProperty, value); }
        }
        #endregion StretchAxis

        #region StretchAxisProperty
        public static readonly DependencyProperty StretchAxisProperty =
            DependencyProperty.Register("StretchAxis",
                typeof(StretchAxis), typeof(SingleAxisStretchViewbox),
                new FrameworkPropertyMetadata(StretchAxis.Horizontal, FrameworkPropertyMetadataOptions.AffectsMeasure));
        #endregion StretchAxisProperty

        #region Methods
        private Size ComputeScaleFactor(Size availableSize, Size contentSize, StretchAxis stretchAxis, StretchDirection stretchDirection)
        {
            // Only Horizontal is handled; any other axis throws during measure and arrange.
            if (stretchAxis != StretchAxis.Horizontal)
            {
                throw new System.NotImplementedException("Only horizontal-axis stretching is currently supported");
            }

            // Example: available width 200, content width 100 gives 2.0; if available height is
            // 150 and content height 100, the height cap later lowers it to 1.5. Zero content
            // width gives infinity or NaN.
            double widthScale = availableSize.Width / contentSize.Width;

            if (widthScale > 1.0d && stretchDirection == StretchDirection.DownOnly)
            {
                // we're down-only and our content is already too small
                widthScale = 1.0d;
            }

            if (widthScale < 1.0d && stretchDirection == StretchDirection.UpOnly)
            {
                // we're up-only and our content is already too big
                widthScale = 1.0d;
            }

            // now apply a sanity check.  we don't want to stretch vertically out of our allotted space
            if (contentSize.Height * widthScale > availableSize.Height)
            {
                // if we have to downscale vertically, then we'll downscale equally in the
                //  horizontal axis to maintain our aspect ratio
                widthScale = availableSize.Height / contentSize.Height;
            }

            // The same factor on both axes keeps the aspect ratio.
            return new Size(widthScale, widthScale);
        }

        protected override Size MeasureOverride(Size constraint)
        {
            UIElement child = this.Child;
            Size childSize = new Size();

            // this viewbox can get away with infinite space because the child
            //  cannot scale past vertically or horizontally
            Size treatAsInfinite = new Size(double.PositiveInfinity, double.PositiveInfinity);

            if (child != null)
            {
                // The child is measured unconstrained to get its natural size, which the scale
                // factor then acts on.
                child.Measure(treatAsInfinite);
                Size contentSize = child.DesiredSize;

                Size scaleFactor = ComputeScaleFactor(constraint, contentSize, StretchAxis, StretchDirection);

                childSize.Width = scaleFactor.Width * contentSize.Width;
                childSize.Height = scaleFactor.Height * contentSize.Height;
            }

            return childSize;
        }

        /// <summary>
        /// Needs the child's DesiredSize from the preceding measure pass; with no child the full
        /// size is taken.
        /// </summary>
        protected override Size ArrangeOverride(Size arrangeSize)
        {
            UIElement child = this.Child;

            if (child == null)
            {
                return arrangeSize;
            }

            Size contentSize = child.DesiredSize;

            Size scaleFactor = ComputeScaleFactor(arrangeSize, contentSize,
                this.StretchAxis, this.StretchDirection);

            // this is the same hack used in Viewbox.ArrangeOverride
            (VisualTreeHelper.GetChild(this, 0) as ContainerVisual).Transform =
                new ScaleTransform(
                    scaleFactor.Width,
                    scaleFactor.Height);

            // place the scaled content in the upper-left corner so that it aligns with
            //  the hack above
            child.Arrange(new Rect(0, 0, child.DesiredSize.Width, arrangeSize.Height / scaleFactor.Height));

            arrangeSize.Width = scaleFactor.Width * contentSize.Width;
            arrangeSize.Height = arrangeSize.Height;

            return arrangeSize;
        }
        #endregion Methods
    }
}
