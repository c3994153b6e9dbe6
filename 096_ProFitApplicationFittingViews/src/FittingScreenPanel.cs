using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;

namespace ProFit.Application.FittingViews
{
    /// <summary>
    /// Panel that displays two fitting views. One on the top half and one on the bottom half
    /// </summary>
    public class FittingScreenPanel : Panel
    {
        #region Public Static Fields

        /// <summary>
        /// Property for current location of panel in the window (top or bottom).
        /// </summary>
        public static readonly DependencyProperty FittingScreenLocationProperty =
            DependencyProperty.RegisterAttached("FittingScreenLocation", typeof(FittingScreenLocation), typeof(FittingScreenPanel), new UIPropertyMetadata());

        #endregion

        #region Public Static Methods

        public static FittingScreenLocation GetFittingScreenLocation(DependencyObject obj)
        {
            return (FittingScreenLocation)obj.GetValue(FittingScreenLocationProperty);
        }

        public static void SetFittingScreenLocation(DependencyObject obj, FittingScreenLocation value)
        {
            obj.SetValue(FittingScreenLocationProperty, value);
        }

        #endregion

        #region Protected Methods

        /// <summary>
        /// Arranges and sizes the top and bottom halves into their availble spaces.
        /// </summary>
        /// <param name="finalSize">Size available within the fitting screen.</param>
        /// <returns>Always returns the specified finalSize.</returns>
        protected override System.Windows.Size ArrangeOverride(System.Windows.Size finalSize)
        {
            // Heights come from the visible-or-hidden state of the children. Collapsed children do
            // not count as present.
            var heights = CalculateHeights(finalSize);

            double topX = 0;
            // The bottom view starts directly under the space reserved for the top entry.
            double bottomX = heights[FittingScreenLocation.Top];

            foreach (var child in Children.Cast<UIElement>())
            {
                // Hidden and collapsed children are not arranged at all.
                if (child.Visibility == Visibility.Visible)
                {
                    var loc = GetFittingScreenLocation(child);

                    switch (loc)
                    {
                        case FittingScreenLocation.Top:
                            {
                                child.Arrange(new Rect(0, topX, finalSize.Width, heights[FittingScreenLocation.Top]));
                                break;
                            }

                        case FittingScreenLocation.Bottom:
                            {
                                child.Arrange(new Rect(0, bottomX, finalSize.Width, heights[FittingScreenLocation.Bottom]));
                                break;
                            }

                        default:
                            {
                                // Every child must declare Top or Bottom. Any other value fails
                                // layout here and in measure.
                                throw new InvalidOperationException("Cannot arrange the child element when the fitting screen location is " + loc);
                            }
                    }
                }
            }

            return finalSize;
        }

        /// <summary>
        /// Determines the desired size of the panel. Since this panel can be infinitely small/large, this method is
        /// used to measure and return the area that the parent can resize this panel to before arranging its children and
        /// content.
        /// </summary>
        /// <param name="availableSize">The measured available size for the current panel.</param>
        /// <returns>The amount of space needed to display this panel and its content.</returns>
        protected override System.Windows.Size MeasureOverride(System.Windows.Size availableSize)
        {
            // Returns the clamped available size. The panel always claims all the space it is
            // offered, never the size of its content.
            var size = availableSize;

            // If the available height is infinity, the measurement calculations below will
            // never resolve behavior and a freeze will occur! Force the size of the available 
            // height to be zero and the widget will disappear, but the application will not
            // freeze.
            if (double.IsPositiveInfinity(size.Height))
            {
                size.Height = 0;
            }

            // An infinite width would also propagate to the children, so it is clamped to zero as
            // well.
            if (double.IsInfinity(size.Width))
            {
                size.Width = 0;
            }

            Dictionary<FittingScreenLocation, double> heights = CalculateHeights(size);

            // Unlike arrange, all children are measured regardless of their visibility.
            foreach (var child in Children.Cast<UIElement>())
            {
                var loc = GetFittingScreenLocation(child);
                switch (loc)
                {
                    case FittingScreenLocation.Top:
                        {
                            child.Measure(new Size(size.Width, heights[FittingScreenLocation.Top]));
                            break;
                        }

                    case FittingScreenLocation.Bottom:
                        {
                            child.Measure(new Size(size.Width, heights[FittingScreenLocation.Bottom]));
                            break;
                        }

                    default:
                        {
                            throw new InvalidOperationException(
                                "Cannot arrange the child element when the fitting screen location is " + loc);
                        }
                }
            }

            return size;
        }

        #endregion

        #region Private Methods

        /// <summary>
        /// Throws when neither location has a non-collapsed child, so at least one view must always
        /// be present. Hidden children still count as present.
        /// </summary>
        private Dictionary<FittingScreenLocation, double> CalculateHeights(System.Windows.Size availableSize)
        {
            bool providingTopFitting =
                Children.Cast<UIElement>()
                .Any(e => GetFittingScreenLocation(e) == FittingScreenLocation.Top && e.Visibility != Visibility.Collapsed);

            bool providingBottomFitting =
                Children.Cast<UIElement>()
                .Any(e => GetFittingScreenLocation(e) == FittingScreenLocation.Bottom && e.Visibility != Visibility.Collapsed);

            double topHeight;
            if (providingTopFitting && providingBottomFitting)
            {
                // With both views present the split is 40.7 percent and the rest. For example, a
                // 1000 px height gives 407 and 593.
                topHeight = availableSize.Height * .407;
            }
            else if (providingTopFitting)
            {
                topHeight = 0;
            }
            else if (providingBottomFitting)
            {
                topHeight = availableSize.Height;
            }
            else
            {
                throw new InvalidOperationException("Must be showing either the top or the bottom panel");
            }

            // The two heights always sum to the available height. For example, 1000 - 407 = 593.
            double bottomHeight = availableSize.Height - topHeight;

            // Keys map to the opposite variable. Callers index by location, so the meaning follows
            // this mapping and not the local variable names.
            return new Dictionary<FittingScreenLocation, double>()
            {
                {FittingScreenLocation.Top, bottomHeight},
                {FittingScreenLocation.Bottom, topHeight}
            };
        }

        #endregion
    }
}
