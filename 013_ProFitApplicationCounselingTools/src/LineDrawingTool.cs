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
    /// Implements a Line drawing mechanism.
    /// </summary>
    public class LineDrawingTool : DrawingTool
    {
        private Line _line;

        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="canvas">The canvas to draw the line temporarily.</param>
        /// <param name="inkCanvas">The InkCanvas to draw the actual line.</param>
        public LineDrawingTool(Canvas canvas, InkCanvas inkCanvas)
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

            _line = new Line();
            _line.Stroke = Brushes.Blue;
            _line.StrokeThickness = 1;
            // Both ends start at the press point so the preview begins as a single point.
            _line.X1 = _mouseDownPoint.X;
            _line.Y1 = _mouseDownPoint.Y;
            _line.X2 = _mouseDownPoint.X;
            _line.Y2 = _mouseDownPoint.Y;
            _canvas.Children.Add(_line);
        }

        /// <summary>
        /// Mouse move handler. Updates the Line	according to the mouse position.
        /// </summary>
        /// <param name="e"></param>
        internal override void MouseMove(MouseEventArgs e)
        {
            base.MouseMove(e);

            if (_isDrawing)
            {
                _line.X2 = _currentMousePoint.X;
                _line.Y2 = _currentMousePoint.Y;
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
                // A click without dragging adds nothing, which keeps zero-length strokes out of
                // the collection.
                if (_mouseDownPoint != _currentMousePoint)
                {
                    // We create a line (approximated with a single-segment
                    // path composed of 2 points), and add it to the Strokes
                    // collection.
                    _inkCanvas.Strokes.Add(CreateLineStroke(_line.X1, _line.Y1, _line.X2, _line.Y2));
                }

                //remove the line used for drag positioning in our Canvas
                _canvas.Children.Remove(_line);
            }

            base.MouseLeftButtonUp(e);
        }

        /// <summary>
        /// Losing capture cancels the drag: the preview is dropped and no stroke is added.
        /// </summary>
        internal override void LostMouseCapture(MouseEventArgs e)
        {
            if (_isDrawing)
            {
                _canvas.Children.Remove(_line);
            }

            base.LostMouseCapture(e);
        }

        /// <summary>
        /// Create the line.
        /// </summary>
        /// <returns></returns>
        private Stroke CreateLineStroke(double x1, double y1, double x2, double y2)
        {
            StylusPointCollection linePoints = new StylusPointCollection();
            linePoints.Add(new StylusPoint(x1, y1));
            linePoints.Add(new StylusPoint(x2, y2));

            Stroke lineStroke = new Stroke(linePoints);
            lineStroke.DrawingAttributes = _inkCanvas.DefaultDrawingAttributes;

            return lineStroke;
        }
    }
}
