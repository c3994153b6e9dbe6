/*
 * Draws an arrow with a left-button drag. The base tool tracks the press point, the current point
 * and whether a drag is active. This tool keeps a blue one-pixel Line on the plain canvas as a
 * preview that follows the mouse. On release, that preview is replaced by three ink strokes on the
 * ink canvas. Losing mouse capture only removes the preview. A press must come first, because
 * move, release and capture loss all use the Line it creates.
 */
using System;
using System.Windows.Controls;
using System.Windows.Ink;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Shapes;

namespace ProFit.Application.CounselingTools
{
    /// <summary>
    /// Implements an Arrow drawing mechanism: a line, as the line tool draws it, with a head of two strokes at the
    /// point the drag ends.
    /// </summary>
    public class ArrowDrawingTool : DrawingTool
    {
        /// <summary>
        /// Each head stroke is HeadLength units long and leans HeadAngle, pi/6 or 30 degrees, to
        /// either side of the shaft.
        /// </summary>
        private const double HeadLength = 10;
        private const double HeadAngle = Math.PI / 6;
        private Line _line;

        public ArrowDrawingTool(Canvas canvas, InkCanvas inkCanvas)
            : base(canvas, inkCanvas)
        {
        }

        internal override void OnMouseLeftButtonDown(MouseButtonEventArgs e)
        {
            base.OnMouseLeftButtonDown(e);

            // Both ends start on the press point, so the line has zero length until the first
            // move.
            _line = new Line { Stroke = Brushes.Blue, StrokeThickness = 1, X1 = _mouseDownPoint.X, Y1 = _mouseDownPoint.Y, X2 = _mouseDownPoint.X, Y2 = _mouseDownPoint.Y };
            _canvas.Children.Add(_line);
        }

        internal override void MouseMove(MouseEventArgs e)
        {
            base.MouseMove(e);

            if (_isDrawing)
            {
                _line.X2 = _currentMousePoint.X;
                _line.Y2 = _currentMousePoint.Y;
            }
        }

        internal override void MouseLeftButtonUp(MouseButtonEventArgs e)
        {
            if (_isDrawing)
            {
                // A press and release on the same point adds no strokes, but the preview is still
                // removed below.
                if (_mouseDownPoint != _currentMousePoint)
                {
                    // For a shaft from (0,0) to (100,0) the angle is 0, and the head ends land
                    // near (91.34, 5) and (91.34, -5).
                    var angle = Math.Atan2(_line.Y2 - _line.Y1, _line.X2 - _line.X1);
                    _inkCanvas.Strokes.Add(CreateLineStroke(_line.X1, _line.Y1, _line.X2, _line.Y2));
                    foreach (var side in new[] { -1, 1 })
                    {
                        _inkCanvas.Strokes.Add(CreateLineStroke(_line.X2, _line.Y2,
                            _line.X2 - HeadLength * Math.Cos(angle + side * HeadAngle), _line.Y2 - HeadLength * Math.Sin(angle + side * HeadAngle)));
                    }
                }

                _canvas.Children.Remove(_line);
            }

            // The base handler runs after the strokes are added, so the drawing state and points
            // checked above still belong to this drag.
            base.MouseLeftButtonUp(e);
        }

        internal override void LostMouseCapture(MouseEventArgs e)
        {
            if (_isDrawing)
            {
                _canvas.Children.Remove(_line);
            }

            base.LostMouseCapture(e);
        }

        private Stroke CreateLineStroke(double x1, double y1, double x2, double y2)
        {
            // Each stroke is a straight segment of two stylus points and takes the ink canvas's
            // default drawing attributes.
            var points = new StylusPointCollection { new StylusPoint(x1, y1), new StylusPoint(x2, y2) };
            return new Stroke(points) { DrawingAttributes = _inkCanvas.DefaultDrawingAttributes };
        }
    }
}
