/*
 * Draws a closed outline sized from the shape's Width and Height. A point sits at the top center
 * and the sides slope down to 16.7% of the height. From there they run straight to 66.7%, and a
 * single curve joins the two lower corners through the bottom.
 */
using System.Windows;
using System.Windows.Media;
using System.Windows.Shapes;

namespace ProFit.Controls.General.WPF
{
    public class SettingsArrowShape : Shape
    {
        #region DefiningGeometry
        /// <summary>
        /// Built anew on each read, so the outline follows the current Width and Height. Fractional
        /// coordinates are rounded to whole units away from zero; for example, Width 25 gives a
        /// center x of 13.
        /// </summary>
        protected override Geometry DefiningGeometry
        {
            get
            {
                // Compute each point.
                Point top_center = new((int)System.Math.Round(Width * 0.5, System.MidpointRounding.AwayFromZero), 0),
                    top_left = new(0, (int)System.Math.Round(Height * 0.167, System.MidpointRounding.AwayFromZero)),
                    bottom_left = new(0, (int)System.Math.Round(Height * 0.667, System.MidpointRounding.AwayFromZero)),
                    bottom_center = new((int)System.Math.Round(Width * 0.5, System.MidpointRounding.AwayFromZero), Height),
                    bottom_right = new(Width, (int)System.Math.Round(Height * 0.667, System.MidpointRounding.AwayFromZero)),
                    top_right = new(Width, (int)System.Math.Round(Height * 0.167, System.MidpointRounding.AwayFromZero));

                // Define the line segments.
                System.Collections.Generic.List<PathSegment> line_segments = new(5);
                line_segments.Add(new LineSegment(top_left, true));
                line_segments.Add(new LineSegment(bottom_left, true));
                // The quadratic curve runs from bottom_left to bottom_right and is pulled toward
                // bottom_center without reaching it. With Height 30 the corners sit at y 20, the
                // control point at 30, and the curve's lowest point at y 25.
                line_segments.Add(new QuadraticBezierSegment(bottom_center, bottom_right, true));
                line_segments.Add(new LineSegment(top_right, true));
                line_segments.Add(new LineSegment(top_center, true));

                // Define the path figure.
                System.Collections.Generic.List<PathFigure> path_figures = new(1);
                // The figure starts at top_center and is marked closed, and the last LineSegment
                // already returns there, so the outline has no gap.
                PathFigure path_figure = new(top_center, line_segments, true);
                path_figures.Add(path_figure);

                // Return the path geometry.
                return new PathGeometry(path_figures);
            }
        }
        #endregion DefiningGeometry
    }
}
