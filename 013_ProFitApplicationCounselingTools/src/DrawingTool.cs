using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace ProFit.Application.CounselingTools
{
    /// <summary>
    /// The base of the drawing tools: a drag on the canvas, from the point the left button went down to the point the
    /// mouse is at. The tools draw their preview on the canvas and add the finished shape to the InkCanvas.
    /// </summary>
    public abstract class DrawingTool
    {
        protected readonly Canvas _canvas;
        protected readonly InkCanvas _inkCanvas;
        protected Point _mouseDownPoint;
        protected Point _currentMousePoint;
        protected bool _isDrawing;

        /// <param name="canvas">The canvas to draw the shape temporarily.</param>
        /// <param name="inkCanvas">The InkCanvas to draw the actual shape.</param>
        protected DrawingTool(Canvas canvas, InkCanvas inkCanvas)
        {
            _canvas = canvas;
            _inkCanvas = inkCanvas;
        }

        /// <summary>Starts a drag at the press point; the canvas keeps the mouse until the button is released.</summary>
        internal virtual void OnMouseLeftButtonDown(MouseButtonEventArgs e)
        {
            _mouseDownPoint = e.GetPosition(_canvas);
            _currentMousePoint = _mouseDownPoint;
            _isDrawing = true;
            _canvas.CaptureMouse();
        }

        internal virtual void MouseMove(MouseEventArgs e)
        {
            if (_isDrawing)
            {
                _currentMousePoint = e.GetPosition(_canvas);
            }
        }

        /// <summary>Ends the drag and gives the mouse back.</summary>
        internal virtual void MouseLeftButtonUp(MouseButtonEventArgs e)
        {
            _isDrawing = false;
            _canvas.ReleaseMouseCapture();
        }

        /// <summary>The shape tools take no text.</summary>
        internal virtual void TextInput(TextCompositionEventArgs e)
        {
        }

        internal virtual void LostMouseCapture(MouseEventArgs e)
        {
            _isDrawing = false;
        }
    }
}
