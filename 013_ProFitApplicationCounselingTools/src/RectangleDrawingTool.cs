/*
 * Lets the user drag out a rectangle that becomes ink. A mouse press places a zero-size blue
 * preview Rectangle on the overlay Canvas at the press point. Each move while drawing resizes and
 * repositions it, and release turns it into a closed Stroke on the InkCanvas and removes the
 * preview. The press and move overrides call the base handler before reading _mouseDownPoint,
 * _currentMousePoint and _isDrawing, while the release and lost-capture overrides use them before
 * calling the base.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Ink;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Shapes;


namespace ProFit.Application.CounselingTools
{
    public class RectangleDrawingTool : DrawingTool
    {
        /// <summary>
        /// Preview shape for the current drag; each press creates a new one.
        /// </summary>
        private Rectangle _rectangle;

        public RectangleDrawingTool(Canvas canvas, InkCanvas inkCanvas)
            : base(canvas, inkCanvas)
        {
        }

        internal override void OnMouseLeftButtonDown(MouseButtonEventArgs e)
        {
            base.OnMouseLeftButtonDown(e);
            _rectangle = new Rectangle();
            _rectangle.Stroke = Brushes.Blue;
            _rectangle.StrokeThickness = 1;
            _rectangle.Width = 0;
            _rectangle.Height = 0;

            _canvas.Children.Add(_rectangle);
            Canvas.SetLeft(_rectangle, _mouseDownPoint.X);
            Canvas.SetTop(_rectangle, _mouseDownPoint.Y);
            
            
        }

        internal override void MouseMove(MouseEventArgs e)
        {
            base.MouseMove(e);
            if (_isDrawing)
            {
                // Absolute differences let the drag go up or left. For example, press at (50,40)
                // and current (20,70) give width 30 and height 30, with left 20 and top 40 from
                // the branches below.
                _rectangle.Width = Math.Abs((_currentMousePoint.X - _mouseDownPoint.X));
                _rectangle.Height = Math.Abs((_currentMousePoint.Y - _mouseDownPoint.Y));

                if (_currentMousePoint.X >= _mouseDownPoint.X)
                {
                    Canvas.SetLeft(_rectangle, _mouseDownPoint.X);
                }
                else
                {
                    Canvas.SetLeft(_rectangle, _currentMousePoint.X);
                }

                if (_currentMousePoint.Y >= _mouseDownPoint.Y)
                {
                    Canvas.SetTop(_rectangle, _mouseDownPoint.Y);
                }
                else
                {
                    Canvas.SetTop(_rectangle, _currentMousePoint.Y);
                }
            }
        }

        internal override void MouseLeftButtonUp(MouseButtonEventArgs e)
        {
            if (_isDrawing)
            {
                // A click without movement adds no stroke, but the preview is still removed.
                if (_mouseDownPoint != _currentMousePoint)
                {
                    // The stroke is built from the preview's current canvas position and size, so
                    // it lands exactly where the outline was shown.
                    _inkCanvas.Strokes.Add(CreateRectangleStroke(new Point(Canvas.GetLeft(_rectangle), Canvas.GetTop(_rectangle)), _rectangle.Width, _rectangle.Height));
                }
                _canvas.Children.Remove(_rectangle);
            }
            base.MouseLeftButtonUp(e);
        }

        /// <summary>
        /// If capture is lost mid-drag, the preview is discarded and no stroke is added.
        /// </summary>
        internal override void LostMouseCapture(MouseEventArgs e)
        {
            if (_isDrawing)
            {
                _canvas.Children.Remove(_rectangle);
            }
            base.LostMouseCapture(e);
        }

        private Stroke CreateRectangleStroke(Point topLeftPoint, double width, double height)
        {
            // Five points trace the corners from top-left through top-right, bottom-right and
            // bottom-left, then repeat the first point to close the outline.
            StylusPointCollection rectanglePoints = new StylusPointCollection();
            rectanglePoints.Add(new StylusPoint(topLeftPoint.X, topLeftPoint.Y));
            rectanglePoints.Add(new StylusPoint(topLeftPoint.X + width, topLeftPoint.Y));
            rectanglePoints.Add(new StylusPoint(topLeftPoint.X + width, topLeftPoint.Y + height));
            rectanglePoints.Add(new StylusPoint(topLeftPoint.X , topLeftPoint.Y + height));
            rectanglePoints.Add(new StylusPoint(topLeftPoint.X, topLeftPoint.Y));
            
            // The stroke takes the InkCanvas default drawing attributes, so it matches the current
            // ink style rather than the blue preview.
            return new Stroke(rectanglePoints)
                       {
                           DrawingAttributes = _inkCanvas.DefaultDrawingAttributes
                       };
        }


    }
}
