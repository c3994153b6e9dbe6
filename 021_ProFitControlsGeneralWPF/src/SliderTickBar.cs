/*
 * Draws the tick marks of a slider as lines across a strip at the slider's edge, instead of the
 * stock TickBar ticks. OnRender takes the strip width from the nearest SliderControl ancestor and
 * the strip position from the nearest Slider ancestor, both found with GetParent. It then spaces
 * the TickMarks entries evenly along the bar. Home marks are drawn thicker and across the full
 * strip; the others are shorter. Because both properties are registered with AffectsRender,
 * assigning a new list or orientation redraws the bar, but changing the list in place does not.
 */
namespace ProFit.Controls.General.WPF
{
    using System;
    using System.Collections.Generic;
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Controls.Primitives;
    using System.Windows.Media;

    /// <summary>
    /// Slider Tick bar.
    /// </summary>
    public class SliderTickBar : TickBar
    {
        #region Static Fields

        /// <summary>
        /// Dependency property for the tick marks.
        /// </summary>
        public static readonly DependencyProperty TickMarksProperty =
           DependencyProperty.Register("TickMarks", typeof(List<SliderTickData>), typeof(SliderTickBar), new FrameworkPropertyMetadata(null, FrameworkPropertyMetadataOptions.AffectsRender));

        /// <summary>
        /// Dependency property for the Orientation.
        /// </summary>
        public static readonly DependencyProperty OrientationProperty =
           DependencyProperty.Register("Orientation", typeof(Orientation), typeof(SliderTickBar), new FrameworkPropertyMetadata(Orientation.Vertical, FrameworkPropertyMetadataOptions.AffectsRender));

        #endregion

        #region Constructors and Destructors

        /// <summary>
        /// Initializes a new instance of the <see cref="SliderTickBar"/> class.
        /// </summary>
        public SliderTickBar()
            : base()
        {
        }

        #endregion

        #region Public Properties

        /// <summary>
        /// Gets or sets TickMarks.
        /// </summary>
        public List<SliderTickData> TickMarks
        {
            // Callers should assign a new list to trigger a redraw; adding to or removing from the
            // current list raises no property change.
            get { return (List<SliderTickData>)this.GetValue(TickMarksProperty); }
            set { this.SetValue(TickMarksProperty, value); }
        }


        /// <summary>
        /// Gets or sets Orientation.
        /// </summary>
        public Orientation Orientation
        {
            // Orientation decides which axis the marks are spread along; it is separate from the
            // TickBar Placement, which picks the edge of the strip.
            get { return (Orientation)this.GetValue(OrientationProperty); }
            set { this.SetValue(OrientationProperty, value); }
        }

        #endregion

        #region Methods

        /// <summary>
        /// On render call back.
        /// </summary>
        /// <param name="dc">The dc.</param>
        protected override void OnRender(DrawingContext dc)
        {
            // Both lookups start at this bar's visual parent and return null when no such ancestor
            // exists.
            var slider = SliderTickBar.GetParent<Slider>(this);
            var sliderControl = SliderTickBar.GetParent<SliderControl>(this);

            // A null list draws nothing, and the bar stays blank.
            if (TickMarks == null)
            {
                return;
            }

            // The strip spans the control's TickMarkWidth across the slider, measured from
            // stripStart.
            var stripWidth = sliderControl.TickMarkWidth;
            var stripStart = 0.0;

            if (Orientation == Orientation.Vertical)
            {
                // With Right placement the strip hugs the slider's far edge: a 60-wide slider and
                // a 20-wide strip give stripStart 40.
                stripStart = this.Placement == TickBarPlacement.Right ? slider.ActualWidth - stripWidth : 0;
            }
            else
            {
                // Same rule as the vertical case, using height and Bottom placement.
                stripStart = this.Placement == TickBarPlacement.Bottom ? slider.ActualHeight - stripWidth : 0;
            }

            var totalTickMarksCount = TickMarks.Count;
            var distance = 0.0;

            if (Orientation == Orientation.Vertical)
            {
                // Marks are spaced evenly over the length left after ReservedSpace: height 210,
                // reserved 10 and 5 marks give a spacing of 50. With one mark the divisor is zero,
                // but the spacing is only used for later marks.
                distance = (this.ActualHeight - this.ReservedSpace) / (totalTickMarksCount - 1);
            }
            else
            {
                distance = (this.ActualWidth - this.ReservedSpace) / (totalTickMarksCount - 1);
            }

            // Half the reserved space goes before the first mark, so with reserved 10 the marks
            // fall at 5, 55, 105, 155 and 205.
            var initialOffSet = this.ReservedSpace / 2;
            // True only for the first mark, which is drawn at the starting offset and sets up the
            // padding.
            var loop = true;
            // Non-home marks are inset by this amount at each end of the strip.
            var delta = 10.0;

            var solidColorBrush = new SolidColorBrush(Color.FromRgb(88, 89, 91));

            foreach (var tickMark in TickMarks)
            {
                if (loop)
                {
                    // The padding is applied only once, so it carries over to every later mark.
                    stripStart += 3; // left padding of 3;
                    stripWidth -= 6; // rigth padding of 3;
                    // Home marks use a pen 4 wide; every other mark uses a pen 2 wide.
                    var pen = tickMark.Home ? new Pen(solidColorBrush, 4) : new Pen(solidColorBrush, 2);

                    // In a vertical bar each mark is a horizontal line at the offset. The 0.5
                    // shift moves it by half a pixel.
                    if (Orientation == Orientation.Vertical)
                    {

                        if (tickMark.Home)
                        {
                            // Drawing the full black line.
                            dc.DrawLine(pen, new Point(stripStart, initialOffSet - 0.5), new Point(stripStart + stripWidth, initialOffSet - 0.5));
                        }
                        else
                        {
                            // Inset by delta on both sides: a 14-wide padded strip starting at 43
                            // gives a line from 53 to 47. Such a strip is narrower than 2 × delta,
                            // so the line is drawn reversed.
                            dc.DrawLine(pen, new Point(stripStart + delta, initialOffSet - 0.5), new Point(stripStart + stripWidth - delta, initialOffSet - 0.5));
                        }
                    }
                    else
                    {
                        // In a horizontal bar each mark is a vertical line at the offset, spanning
                        // the strip.
                        if (tickMark.Home)
                        {
                            // Drawing the full black line.
                            dc.DrawLine(pen, new Point(initialOffSet, stripStart), new Point(initialOffSet, stripStart + stripWidth));
                        }
                        else
                        {
                            dc.DrawLine(pen, new Point(initialOffSet, stripStart + delta), new Point(initialOffSet, stripStart + stripWidth - delta));
                        }
                    }

                    loop = false;
                }
                else
                {

                    // Every later mark moves one spacing further along before it is drawn.
                    initialOffSet += distance;
                    var pen = tickMark.Home ? new Pen(solidColorBrush, 4) : new Pen(solidColorBrush, 2);

                    if (Orientation == Orientation.Vertical)
                    {
                        if (tickMark.Home)
                        {
                            // Drawing the full black line.
                            dc.DrawLine(pen, new Point(stripStart, initialOffSet - 0.5), new Point(stripStart + stripWidth, initialOffSet - 0.5));
                        }
                        else
                        {
                            dc.DrawLine(pen, new Point(stripStart + delta, initialOffSet - 0.5), new Point(stripStart + stripWidth - delta, initialOffSet - 0.5));
                        }
                    }
                    else
                    {

                        if (tickMark.Home)
                        {
                            // Drawing the full black line.
                            dc.DrawLine(pen, new Point(initialOffSet, stripStart), new Point(initialOffSet, stripStart + stripWidth));
                        }
                        else
                        {
                            dc.DrawLine(pen, new Point(initialOffSet, stripStart + delta), new Point(initialOffSet, stripStart + stripWidth - delta));
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Gets the parent.
        /// </summary>
        /// <typeparam name="T">Type of the framework element</typeparam>
        /// <param name="child">The child.</param>
        public static T GetParent<T>(FrameworkElement child) where T : FrameworkElement
        {
            // The start element itself is never tested; only its ancestors are.
            var parent = child;

            while (true)
            {
                // VisualTreeHelper.GetParent returns null at the root of the tree, and that ends
                // the walk below.
                var parentObject = VisualTreeHelper.GetParent(parent);

                if (parentObject is T)
                {
                    return (T)parentObject;
                }
                else if (parentObject is FrameworkElement)
                {
                    parent = (FrameworkElement)parentObject;
                }
                else
                {
                    // A null parent, or any parent that is not a FrameworkElement, stops the
                    // search.
                    break;
                }
            }

            return null;
        }

        #endregion
    }
}
