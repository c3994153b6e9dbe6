/*
 * Draws a bordered box with a triangular callout on one edge, producing the geometry for the base
 * border's background, outer border and inner border. GenerateGeometry picks one of four edge
 * strategies from CalloutEdge and asks it for that edge's border thickness and the callout size
 * enlarged by it. It shrinks the rectangle to leave room for the callout, then walks the rounded
 * rectangle clockwise, letting the strategy insert the triangle on its edge. Only the outer border
 * uses the enlarged callout, so its triangle encloses the smaller inner and background triangle.
 * Setting CalloutPlacement, when CalloutPlacementType is LeftRight or TopBottom, moves the callout
 * to the edge opposite the placement direction and adjusts padding or the child's offset.
 */
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Controls.Primitives;

namespace ProFit.Setup
{
    public class CalloutBorder : CustomBorder
    {
        public CalloutBorder()
        {
        }

        //just some properties you use to determine the borders appearance
        public double CalloutWidth
        {
            get { return (double)GetValue(CalloutWidthProperty); }
            set { SetValue(CalloutWidthProperty, value); }
        }
        public double CalloutHeight
        {
            get { return (double)GetValue(CalloutHeightProperty); }
            set { SetValue(CalloutHeightProperty, value); }
        }
        public double CalloutOffset
        {
            get { return (double)GetValue(CalloutOffsetProperty); }
            set { SetValue(CalloutOffsetProperty, value); }
        }
        public Dock CalloutEdge
        {
            get { return (Dock)GetValue(CalloutEdgeProperty); }
            set { SetValue(CalloutEdgeProperty, value); }
        }

        //This is used to set the callout pointing side
        public PlacementMode CalloutPlacement
        {
            get { return (PlacementMode)GetValue(CalloutPlacementProperty); }
            set { SetValue(CalloutPlacementProperty, value); }
        }

        /// <summary>
        /// Static dependency-property callback; it forwards to the virtual instance handler so
        /// derived classes can override the reaction.
        /// </summary>
        private static void OnCalloutPlacementChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var control = (CalloutBorder)d;
            control.OnCalloutPlacementChanged(e);
        }

        /// <summary>
        /// Runs only when CalloutPlacement changes value and reads CalloutPlacementType at that
        /// moment. The default Bottom placement never triggers it, and changing the type later does
        /// not rerun it. A later change of CalloutWidth or CalloutHeight does not update the
        /// padding or translation set here. Type None, and placement modes other than the two
        /// handled for each type, leave everything unchanged.
        /// </summary>
        protected virtual void OnCalloutPlacementChanged(DependencyPropertyChangedEventArgs e)
        {
            switch (CalloutPlacementType)
            {
                case CalloutPlacementType.LeftRight:
                    var newValue = (PlacementMode)e.NewValue;

                    switch (newValue)
                    {
                        case PlacementMode.Right:
                            // The whole Padding is replaced: the callout side gets CalloutWidth
                            // plus 9, so the default width 15 gives 24, and the other three sides
                            // become 0.
                            Padding = new Thickness(CalloutWidth + 9, 0, 0, 0);
                            CalloutEdge = Dock.Left;
                            break;
                        case PlacementMode.Left:
                            Padding = new Thickness(0, 0, CalloutWidth + 9, 0);
                            CalloutEdge = Dock.Right;
                            break;
                    }
                    break;
                case CalloutPlacementType.TopBottom:
                    var newValue2 = (PlacementMode)e.NewValue;

                    switch (newValue2)
                    {
                        case PlacementMode.Bottom:
                            // Child may not exist yet when placement is set before content.
                            if (Child != null)
                                Child.RenderTransform = null;
                            CalloutEdge = Dock.Top;
                            break;

                        case PlacementMode.Top:
                            if (Child != null)
                                Child.RenderTransform = new System.Windows.Media.TranslateTransform(0, CalloutHeight * -1);
                            CalloutEdge = Dock.Bottom;
                            break;
                    }
                    break;
            }
        }

        public CalloutPlacementType CalloutPlacementType
        {
            get { return (CalloutPlacementType)GetValue(CalloutPlacementTypeProperty); }
            set { SetValue(CalloutPlacementTypeProperty, value); }
        }

        private static void OnCalloutPlacementTypeChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var control = (CalloutBorder)d;
            control.OnCalloutPlacementTypeChanged(e);
        }

        /// <summary>
        /// Empty hook: changing the placement type alone alters no padding, edge or transform.
        /// </summary>
        protected virtual void OnCalloutPlacementTypeChanged(DependencyPropertyChangedEventArgs e)
        {
        }

        /// <summary>
        /// Defaults are width and height 15, offset 0, edge Left, placement Bottom and type None;
        /// every callout property is registered with AffectsRender, so changing one invalidates
        /// rendering.
        /// </summary>
        public static readonly DependencyProperty CalloutWidthProperty = DependencyProperty.Register("CalloutWidth", typeof(double), typeof(CalloutBorder), new FrameworkPropertyMetadata(15.0d, FrameworkPropertyMetadataOptions.AffectsRender));
        public static readonly DependencyProperty CalloutHeightProperty = DependencyProperty.Register("CalloutHeight", typeof(double), typeof(CalloutBorder), new FrameworkPropertyMetadata(15.0d, FrameworkPropertyMetadataOptions.AffectsRender));
        public static readonly DependencyProperty CalloutOffsetProperty = DependencyProperty.Register("CalloutOffset", typeof(double), typeof(CalloutBorder), new FrameworkPropertyMetadata(0.0d, FrameworkPropertyMetadataOptions.AffectsRender));
        public static readonly DependencyProperty CalloutEdgeProperty = DependencyProperty.Register("CalloutEdge", typeof(Dock), typeof(CalloutBorder), new FrameworkPropertyMetadata(Dock.Left, FrameworkPropertyMetadataOptions.AffectsRender));
        public static readonly DependencyProperty CalloutPlacementProperty = DependencyProperty.Register("CalloutPlacement", typeof(PlacementMode), typeof(CalloutBorder), new FrameworkPropertyMetadata(PlacementMode.Bottom, FrameworkPropertyMetadataOptions.AffectsRender, OnCalloutPlacementChanged));
        public static readonly DependencyProperty CalloutPlacementTypeProperty = DependencyProperty.Register("CalloutPlacementType", typeof(CalloutPlacementType), typeof(CalloutBorder), new FrameworkPropertyMetadata(CalloutPlacementType.None, FrameworkPropertyMetadataOptions.AffectsRender, OnCalloutPlacementTypeChanged));

        #region Overrides

        protected override void GenerateBackgroundGeometry(System.Windows.Media.StreamGeometryContext ctx, System.Windows.Rect rect, System.Windows.CornerRadius cornerRadius)
        {
            // The background uses the unenlarged callout size, like the inner border.
            GenerateGeometry(ctx, rect, cornerRadius, false);
        }

        //Border
        protected override void GenerateOuterBorderGeometry(System.Windows.Media.StreamGeometryContext ctx, System.Windows.Rect rect, System.Windows.CornerRadius cornerRadius, System.Windows.Thickness borderThickness)
        {
            // Only the outer border passes true, so its triangle is drawn at the size enlarged by
            // the border thickness.
            GenerateGeometry(ctx, rect, cornerRadius, true);
        }

        protected override void GenerateInnerBorderGeometry(System.Windows.Media.StreamGeometryContext ctx, System.Windows.Rect rect, System.Windows.CornerRadius cornerRadius)
        {
            GenerateGeometry(ctx, rect, cornerRadius, false);
        }

        #endregion Overrides

        // the actual generation logic for background, outer border and inner border
        private void GenerateGeometry(StreamGeometryContext ctx, Rect totalRect, CornerRadius cornerRadius, bool isOuterBorder)
        {
            // The steps run in a fixed order. The strategy gives the edge thickness, the enlarged
            // size is derived from it, and the rectangle is shrunk by that enlarged size for all
            // three geometries. Background, inner and outer outlines therefore share one box and
            // differ only in triangle size.
            Size calloutSize = new Size(CalloutWidth, CalloutHeight);
            Thickness borderThickness = this.BorderThickness;
            Dock calloutEdge = CalloutEdge;

            var calloutBorder = CreateCalloutEdge(calloutEdge);
            var calloutBorderThickness = calloutBorder.GetEdgeThickness(borderThickness);
            var calloutSizeWithBorder = calloutBorder.GetSizeWithBorder(calloutBorderThickness, calloutSize);
            // ResizeTotalRect changes this method's copy of the rect through ref; all corner
            // points below are taken from the shrunk rect.
            calloutBorder.ResizeTotalRect(ref totalRect, calloutSizeWithBorder);
            if (isOuterBorder)
            {
                calloutSize = calloutSizeWithBorder;
            }

            // calculate all points
            double top = totalRect.Top,
            right = totalRect.Right,
            bottom = totalRect.Bottom,
            left = totalRect.Left;

            // Each pair marks where a straight edge meets its corner arc; with a zero radius both
            // points of a corner coincide, which is why the arcs below can be skipped.
            Point topLeft = new Point(left, top + cornerRadius.TopLeft);
            Point topLeftEnd = new Point(left + cornerRadius.TopLeft, top);
            Point topRightStart = new Point(right - cornerRadius.TopRight, top);
            Point topRight = new Point(right, top + cornerRadius.TopRight);
            Point bottomRight = new Point(right, bottom - cornerRadius.BottomRight);
            Point bottomRightEnd = new Point(right - cornerRadius.BottomRight, bottom);
            Point bottomLeftStart = new Point(left + cornerRadius.BottomLeft, bottom);
            Point bottomLeft = new Point(left, bottom - cornerRadius.BottomLeft);

            // attach border to first edge, start from edge middle for correct stroke calculate
            ctx.BeginFigure(topLeftEnd, true, true);

            // create callout
            if (calloutEdge == Dock.Top)
            {
                // The Top strategy draws from the figure start through its triangle, and the
                // following LineTo finishes the edge to the top-right corner.
                calloutBorder.GenerateCalloutGeometry(ctx,
                    totalRect, cornerRadius, calloutSize, calloutSizeWithBorder, CalloutOffset);
            }

            // draw callout or just line to next corner
            ctx.LineTo(topRightStart, true, false);

            // top right angle
            if (!IsZero(cornerRadius.TopRight))
            {
                // Quarter arc with the corner radius, swept clockwise to match the walk direction;
                // stroked and without smooth join like the lines.
                ctx.ArcTo(topRight,
                    new Size(cornerRadius.TopRight, cornerRadius.TopRight), 0, false, SweepDirection.Clockwise, true, false);
            }

            // create callout
            if (calloutEdge == Dock.Right)
            {
                calloutBorder.GenerateCalloutGeometry(ctx,
                    totalRect, cornerRadius, calloutSize, calloutSizeWithBorder, CalloutOffset);
            }

            // draw callout or just line to next corner
            ctx.LineTo(bottomRight, true, false);

            if (!IsZero(cornerRadius.BottomRight))
            {
                ctx.ArcTo(bottomRightEnd,
                    new Size(cornerRadius.BottomRight, cornerRadius.BottomRight), 0, false, SweepDirection.Clockwise, true, false);
            }

            // create callout
            if (calloutEdge == Dock.Bottom)
            {
                calloutBorder.GenerateCalloutGeometry(ctx,
                    totalRect, cornerRadius, calloutSize, calloutSizeWithBorder, CalloutOffset);
            }

            // draw callout or just line to next corner
            ctx.LineTo(bottomLeftStart, true, false);

            if (!IsZero(cornerRadius.BottomLeft))
            {
                ctx.ArcTo(bottomLeft,
                    new Size(cornerRadius.BottomLeft, cornerRadius.BottomLeft), 0, false, SweepDirection.Clockwise, true, false);
            }

            // create callout
            if (calloutEdge == Dock.Left)
            {
                // Reached after the bottom-left corner, so the Left strategy must draw upward
                // along the edge.
                calloutBorder.GenerateCalloutGeometry(ctx,
                    totalRect, cornerRadius, calloutSize, calloutSizeWithBorder, CalloutOffset);
            }

            // draw callout or just line to next corner
            ctx.LineTo(topLeft, true, false);

            if (!IsZero(cornerRadius.TopLeft))
            {
                // This final arc ends at the figure's start point; BeginFigure already marked the
                // figure as closed and filled.
                ctx.ArcTo(topLeftEnd,
                    new Size(cornerRadius.TopLeft, cornerRadius.TopLeft), 0, false, SweepDirection.Clockwise, true, false);
            }
        }

        /// <summary>
        /// Dock has four named values, so the default branch is reached only by a value cast from
        /// outside the enum.
        /// </summary>
        private ICalloutEdge CreateCalloutEdge(Dock calloutEdge)
        {
            switch (calloutEdge)
            {
                case Dock.Left:
                    return new LeftCallout();
                case Dock.Top:
                    return new TopCallout();
                case Dock.Right:
                    return new RightCallout();
                case Dock.Bottom:
                    return new BottomCallout();
                default:
                    throw new InvalidOperationException("Callout border not supported for edge: " + calloutEdge);
            }
        }

        /// <summary>
        /// Triangle on the right edge with its tip pointing right; space for it is taken from the
        /// rect's right side.
        /// </summary>
        public class RightCallout : ICalloutEdge
        {
            public double GetEdgeThickness(Thickness thickness)
            {
                return thickness.Left;
            }
            
            public Size GetSizeWithBorder(double calloutBorderThickness, Size calloutSize)
            {
                var distHalfJoinToBorderNew = calloutBorderThickness;
                // The second leg scales the thickness by the triangle's width over half its
                // height, and the hypotenuse of both legs replaces the thickness in the new width.
                // Example W=15, H=15, t=1: leg 1·15/7.5 = 2, hypotenuse √5 ≈ 2.236, width 15 +
                // 2.236 − 1 ≈ 16.236.
                var distHalfJoinToOldBorder = distHalfJoinToBorderNew * calloutSize.Width / (0.5*calloutSize.Height);
                var joinEndToNewBorder = Math.Sqrt(distHalfJoinToBorderNew*distHalfJoinToBorderNew +
                                                   distHalfJoinToOldBorder*distHalfJoinToOldBorder);
                var width = calloutSize.Width + joinEndToNewBorder - calloutBorderThickness;
                // The height is scaled from the new width, so the enlarged triangle keeps the W:H
                // ratio (≈ 16.236 in the example); a zero CalloutWidth or CalloutHeight yields
                // non-finite values, as double division does not throw.
                return new Size(width, width*calloutSize.Height/calloutSize.Width);
            }

            public void ResizeTotalRect(ref Rect totalRect, Size calloutSizeWithBorder)
            {
                // Only the width shrinks and X stays put, so the callout space comes off the right
                // side.
                totalRect.Width -= calloutSizeWithBorder.Width;
            }

            public void GenerateCalloutGeometry(StreamGeometryContext ctx, Rect totalRect, CornerRadius cornerRadius, Size calloutSize, Size calloutSizeWithBorder, double calloutOffset)
            {
                // calculate callout starting point relative to center
                double calloutStart = calloutOffset + 0.5 * (calloutSizeWithBorder.Height - calloutSize.Height);

                // calculate all points
                Point topStart = new Point(totalRect.Right, calloutStart);
                // Drawn downward from top to tip to bottom because this edge is walked top to
                // bottom, after the top-right corner.
                Point topEnd = new Point(totalRect.Right + calloutSize.Width, calloutStart + 0.5 * calloutSize.Height);
                // calloutStart is not added to totalRect.Top, so CalloutOffset is measured from y
                // = 0 of the drawing. For inner and background geometry, the half-difference in
                // heights (≈ 0.618 for 16.236 against 15) moves the smaller triangle down to
                // centre it within the outer one.
                Point bottom = new Point(totalRect.Right, calloutStart + calloutSize.Height);

                // draw callout or just line to next corner
                ctx.LineTo(topStart, true, false);
                ctx.LineTo(topEnd, true, false);
                ctx.LineTo(bottom, true, false);
            }
        }

        /// <summary>
        /// Mirror of RightCallout with the triangle on the left edge; the size formula is
        /// identical.
        /// </summary>
        public class LeftCallout : ICalloutEdge
        {
            public double GetEdgeThickness(Thickness thickness)
            {
                return thickness.Left;
            }

            public Size GetSizeWithBorder(double calloutBorderThickness, Size calloutSize)
            {
                var distHalfJoinToBorderNew = calloutBorderThickness;
                var distHalfJoinToOldBorder = distHalfJoinToBorderNew * calloutSize.Width / (0.5 * calloutSize.Height);
                var joinEndToNewBorder = Math.Sqrt(distHalfJoinToBorderNew * distHalfJoinToBorderNew +
                                                   distHalfJoinToOldBorder * distHalfJoinToOldBorder);
                var width = calloutSize.Width + joinEndToNewBorder - calloutBorderThickness;
                return new Size(width, width * calloutSize.Height / calloutSize.Width);
            }

            public void ResizeTotalRect(ref Rect totalRect, Size calloutSizeWithBorder)
            {
                // X moves right by the enlarged width and the width is clamped at zero, so for the
                // outer border the tip, drawn at Left minus the callout width, lands exactly on
                // the original left edge.
                totalRect.X += calloutSizeWithBorder.Width;
                totalRect.Width = Math.Max(0.0, totalRect.Width - calloutSizeWithBorder.Width);
            }

            public void GenerateCalloutGeometry(StreamGeometryContext ctx, Rect totalRect, CornerRadius cornerRadius, Size calloutSize, Size calloutSizeWithBorder, double calloutOffset)
            {
                // calculate callout starting point relative to center
                double calloutStart = calloutOffset + 0.5 * (calloutSizeWithBorder.Height - calloutSize.Height);

                // calculate all points
                Point topStart = new Point(totalRect.Left, calloutStart);
                Point topEnd = new Point(totalRect.Left - calloutSize.Width, calloutStart + 0.5 * calloutSize.Height);
                Point bottom = new Point(totalRect.Left, calloutStart + calloutSize.Height);

                // draw callout or just line to next corner
                ctx.LineTo(bottom, true, false);
                ctx.LineTo(topEnd, true, false);
                ctx.LineTo(topStart, true, false);
            }
        }

        /// <summary>
        /// Triangle on the top edge pointing up; the size formula swaps the roles of width and
        /// height compared with the side callouts.
        /// </summary>
        private class TopCallout : ICalloutEdge
        {
            public double GetEdgeThickness(Thickness thickness)
            {
                return thickness.Top;
            }

            public Size GetSizeWithBorder(double calloutBorderThickness, Size calloutSize)
            {
                var distHalfJoinToBorderNew = calloutBorderThickness;
                // Example W=20, H=10, t=1: leg 1·10/10 = 1, hypotenuse √2 ≈ 1.414, height 10 +
                // 1.414 − 1 ≈ 10.414, width 10.414·20/10 ≈ 20.828.
                var distHalfJoinToOldBorder = distHalfJoinToBorderNew * calloutSize.Height / (0.5 * calloutSize.Width);
                var joinEndToNewBorder = Math.Sqrt(distHalfJoinToBorderNew * distHalfJoinToBorderNew +
                                                   distHalfJoinToOldBorder * distHalfJoinToOldBorder);
                var height = calloutSize.Height + joinEndToNewBorder - calloutBorderThickness;
                return new Size(height * calloutSize.Width / calloutSize.Height, height);
            }

            public void ResizeTotalRect(ref Rect totalRect, Size calloutSizeWithBorder)
            {
                // The rect moves down by the enlarged height, so for the outer border the tip at
                // Top minus the callout height touches the original top edge.
                totalRect.Y += calloutSizeWithBorder.Height;
                totalRect.Height -= calloutSizeWithBorder.Height;
            }

            public void GenerateCalloutGeometry(StreamGeometryContext ctx, Rect totalRect, CornerRadius cornerRadius, Size calloutSize, Size calloutSizeWithBorder, double calloutOffset)
            {
                // calculate callout starting point relative to center
                double calloutStart = calloutOffset + totalRect.Left + cornerRadius.TopLeft + 0.5 * (calloutSizeWithBorder.Width - calloutSize.Width);

                // calculate all points
                Point leftStart = new Point(calloutStart, totalRect.Top);
                // X is measured from the end of the top-left arc (Left plus its radius) plus
                // CalloutOffset, and the half-difference in widths centres the inner triangle; the
                // tip sits at the triangle's horizontal midpoint.
                Point topEnd = new Point(calloutStart + 0.5 * calloutSize.Width, totalRect.Top - calloutSize.Height);
                Point rightStart = new Point(calloutStart + calloutSize.Width, totalRect.Top);

                // draw callout or just line to next corner
                ctx.LineTo(leftStart, true, false);
                ctx.LineTo(topEnd, true, false);
                ctx.LineTo(rightStart, true, false);
            }
        }

        /// <summary>
        /// Triangle on the bottom edge pointing down; the size formula matches TopCallout.
        /// </summary>
        private class BottomCallout : ICalloutEdge
        {
            public double GetEdgeThickness(Thickness thickness)
            {
                return thickness.Top;
            }

            public Size GetSizeWithBorder(double calloutBorderThickness, Size calloutSize)
            {
                var distHalfJoinToBorderNew = calloutBorderThickness;
                var distHalfJoinToOldBorder = distHalfJoinToBorderNew * calloutSize.Height / (0.5 * calloutSize.Width);
                var joinEndToNewBorder = Math.Sqrt(distHalfJoinToBorderNew * distHalfJoinToBorderNew +
                                                   distHalfJoinToOldBorder * distHalfJoinToOldBorder);
                var height = calloutSize.Height + joinEndToNewBorder - calloutBorderThickness;
                return new Size(height*calloutSize.Width/calloutSize.Height, height);
            }

            public void ResizeTotalRect(ref Rect totalRect, Size calloutSizeWithBorder)
            {
                // Only the height shrinks and Y stays put, so the triangle's space is taken below
                // the box.
                totalRect.Height -= calloutSizeWithBorder.Height;
            }

            public void GenerateCalloutGeometry(StreamGeometryContext ctx, Rect totalRect, CornerRadius cornerRadius, Size calloutSize, Size calloutSizeWithBorder, double calloutOffset)
            {
                // calculate callout starting point relative to center
                double calloutStart = calloutOffset + totalRect.Left + cornerRadius.TopLeft + 0.5 * (calloutSizeWithBorder.Width - calloutSize.Width);

                // calculate all points
                Point leftStart = new Point(calloutStart, totalRect.Bottom);
                // This edge is walked right to left after the bottom-right corner, so the
                // points are drawn from right to left.
                Point topEnd = new Point(calloutStart + 0.5 * calloutSize.Width, totalRect.Bottom + calloutSize.Height);
                // The start is measured from Left plus the top-left corner radius, as in
                // TopCallout.
                Point rightStart = new Point(calloutStart + calloutSize.Width, totalRect.Bottom);
                
                // draw callout or just line to next corner
                ctx.LineTo(rightStart, true, false);
                ctx.LineTo(topEnd, true, false);
                ctx.LineTo(leftStart, true, false);
            }
        }

        /// <summary>
        /// Per-edge strategy. GenerateGeometry calls GetEdgeThickness, GetSizeWithBorder and
        /// ResizeTotalRect before drawing, then calls GenerateCalloutGeometry once while walking
        /// the edge. That call must leave the path at the triangle's far end so the next LineTo
        /// continues the outline.
        /// </summary>
        private interface ICalloutEdge
        {
            double GetEdgeThickness(Thickness thickness);
            Size GetSizeWithBorder(double calloutBorderThickness, Size calloutSize);
            void GenerateCalloutGeometry(StreamGeometryContext ctx, Rect totalRect, CornerRadius cornerRadius,
                Size calloutSize, Size calloutSizeWithBorder, double calloutOffset);
            void ResizeTotalRect(ref Rect totalRect, Size calloutSizeWithBorder);
        }
    }
}
