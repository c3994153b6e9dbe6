using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Ink;
using System.Windows.Media;
using System.Windows.Shapes;

namespace ProFit.Application.CounselingTools
{
    /// <summary>
    /// Implements an Ellipse drawing mechanism.
    /// </summary>
    public class EllipseDrawingTool : DrawingTool
    {
        private Ellipse _ellipse;

        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="canvas">The canvas to draw the Ellipse temporarily.</param>
        /// <param name="inkCanvas">The InkCanvas to draw the actual Ellipse.</param>
        public EllipseDrawingTool(Canvas canvas, InkCanvas inkCanvas)
            : base(canvas, inkCanvas)
        {
        }

        /// <summary>
        /// Left mouse button down handler.
        /// </summary>
        /// <param name="e"></param>
        internal override void OnMouseLeftButtonDown(MouseButtonEventArgs e)
        {
            base.OnMouseLeftButtonDown(e);

            _ellipse = new Ellipse();
            _ellipse.Stroke = Brushes.Blue;
            _ellipse.StrokeThickness = 1;
            _ellipse.Width = 0;
            _ellipse.Height = 0;
            _canvas.Children.Add(_ellipse);
            // The preview starts at zero size at the press point; MouseMove grows it from there.
            Canvas.SetLeft(_ellipse, _mouseDownPoint.X);
            Canvas.SetTop(_ellipse, _mouseDownPoint.Y);
        }

        /// <summary>
        /// Mouse move handler. Updates the Ellipse	according to the mouse position.
        /// </summary>
        /// <param name="e"></param>
        internal override void MouseMove(MouseEventArgs e)
        {
            base.MouseMove(e);

            if (_isDrawing)
            {
                // Width and height take the absolute difference, and the top-left corner takes the
                // smaller coordinate, so dragging up or left still gives a positive-size ellipse.
                _ellipse.Width = Math.Abs(_currentMousePoint.X - _mouseDownPoint.X);
                _ellipse.Height = Math.Abs(_currentMousePoint.Y - _mouseDownPoint.Y);

                if (_currentMousePoint.X >= _mouseDownPoint.X)
                    Canvas.SetLeft(_ellipse, _mouseDownPoint.X);
                else
                    Canvas.SetLeft(_ellipse, _currentMousePoint.X);

                if (_currentMousePoint.Y >= _mouseDownPoint.Y)
                    Canvas.SetTop(_ellipse, _mouseDownPoint.Y);
                else
                    Canvas.SetTop(_ellipse, _currentMousePoint.Y);
            }
        }

        /// <summary>
        /// Left mouse button up handler. Performs end-of-drawing tasks.
        /// </summary>
        /// <param name="e"></param>
        internal override void MouseLeftButtonUp(MouseButtonEventArgs e)
        {
            if (_isDrawing)
            {
                // A click without movement adds no stroke, which avoids a zero-radius ellipse of
                // coincident points.
                if (_mouseDownPoint != _currentMousePoint)
                {
                    // We create a stroke approximating the ellipse
                    // and add it to the InkCanvas.Strokes collection.
                    Point ellipseCorner = new Point(Canvas.GetLeft(_ellipse), Canvas.GetTop(_ellipse));
                    double radiusX = _ellipse.Width / 2;
                    double radiusY = _ellipse.Height / 2;
                    double centerX = ellipseCorner.X + _ellipse.Width / 2;
                    double centerY = ellipseCorner.Y + _ellipse.Height / 2;
                    // The number of points grows with the larger radius,
                    // with a minimum of 60.
                    int numSteps = Math.Max(60, (int)(Math.Max(radiusX, radiusY) * 0.25));
                    _inkCanvas.Strokes.Add(CreateEllipseStroke(centerX, centerY, radiusX, radiusY, 0, numSteps));
                }

                //remove the ellipse used for drag positioning in our Canvas
                _canvas.Children.Remove(_ellipse);
            }

            base.MouseLeftButtonUp(e);
        }

        /// <summary>
        /// When capture is lost mid-drag the preview is removed and no stroke is added.
        /// </summary>
        internal override void LostMouseCapture(MouseEventArgs e)
        {
            if (_isDrawing)
            {
                _canvas.Children.Remove(_ellipse);
            }

            base.LostMouseCapture(e);
        }

        /// <summary>
        /// Create the ellipse.
        /// </summary>
        /// <returns></returns>
        private Stroke CreateEllipseStroke(double centerX, double centerY, double radiusX, double radiusY, double angle, int numberOfSteps)
        {
            StylusPointCollection ellipsePoints = new StylusPointCollection();

            // The angle is in degrees and negated so positive values rotate counterclockwise in
            // screen coordinates where y points down; callers here always pass 0.
            double angleRad = -angle / 180 * Math.PI;
            double sinAngleRad = Math.Sin(angleRad);
            double cosAngleRad = Math.Cos(angleRad);

            // Make sure we end up at the point where we started drawing:
            for (int i = 0; i <= numberOfSteps; i++)
            {
                double theta = 2 * Math.PI * (double)i / (double)numberOfSteps;
                double sinTheta = Math.Sin(theta);
                double cosTheta = Math.Cos(theta);

                // Using parameterized ellipse formulae:
                ellipsePoints.Add(new StylusPoint(centerX +
                    ((radiusX * cosTheta * cosAngleRad) -
                     (radiusY * sinTheta * sinAngleRad)),
                centerY +
                    ((radiusX * cosTheta * sinAngleRad) +
                     (radiusY * sinTheta * cosAngleRad))));
            }

            Stroke ellipseStroke = new Stroke(ellipsePoints);
            // The stroke shares the current default attributes object; a colour change rebuilds
            // that object, so existing strokes keep their colour.
            ellipseStroke.DrawingAttributes = _inkCanvas.DefaultDrawingAttributes;

            return ellipseStroke;
        }
    }
}
