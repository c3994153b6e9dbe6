using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Ink;
using System.Windows.Media;

namespace ProFit.Application.CounselingTools
{
    /// <summary>
    /// Drawing user control. It can be used to draw different shapes: Freehand, line, arrow, ellipse and rectangle.
    /// </summary>
    public partial class DrawingUserControl : UserControl
    {
        /// <summary>
        /// Identifies the DrawingMode dependency property.
        /// </summary>
        public static readonly DependencyProperty DrawingModeProperty =
          DependencyProperty.Register(
              "DrawingMode",
              typeof(DrawingMode),
              typeof(DrawingUserControl),
              new FrameworkPropertyMetadata(
                  DrawingMode.None,
                  new PropertyChangedCallback(OnDrawingModeChanged)));

        /// <summary>
        /// Identifies the NativeWidth dependency property.
        /// </summary>
        public static readonly DependencyProperty NativeWidthProperty =
          DependencyProperty.Register(
              "NativeWidth",
              typeof(double),
              typeof(DrawingUserControl),
              new FrameworkPropertyMetadata((double)500,
                  FrameworkPropertyMetadataOptions.None,
                  new PropertyChangedCallback(OnNativeWidthChanged),
                  new CoerceValueCallback(CoerceNativeWidthValue)));

        /// <summary>
        /// Identifies the NativeHeight dependency property.
        /// </summary>
        public static readonly DependencyProperty NativeHeightProperty =
          DependencyProperty.Register(
              "NativeHeight",
              typeof(double),
              typeof(DrawingUserControl),
              new FrameworkPropertyMetadata((double)500,
                  FrameworkPropertyMetadataOptions.None,
                  new PropertyChangedCallback(OnNativeHeightChanged),
                  new CoerceValueCallback(CoerceNativeHeightValue)));

        /// <summary>
        /// Identifies the Scale dependency property.
        /// </summary>
        public static readonly DependencyProperty ScaleProperty =
          DependencyProperty.Register(
              "Scale",
              typeof(double),
              typeof(DrawingUserControl),
              new FrameworkPropertyMetadata(1.0,
                  new PropertyChangedCallback(OnScaleChanged)));

        /// <summary>
        /// Identifies the Color dependency property.
        /// </summary>
        public static readonly DependencyProperty ColorProperty =
          DependencyProperty.Register(
              "Color",
              typeof(Color),
              typeof(DrawingUserControl),
              new FrameworkPropertyMetadata(Colors.Black,
                  new PropertyChangedCallback(OnColorChanged)));

        // Identifies the CanUndo dependency property key.
        private static readonly DependencyPropertyKey CanUndoPropertyKey =
          DependencyProperty.RegisterReadOnly(
              "CanUndo",
              typeof(bool),
              typeof(DrawingUserControl),
              new FrameworkPropertyMetadata(false));

        /// <summary>
        /// Identifies the CanUndo dependency property.
        /// </summary>
        public static readonly DependencyProperty CanUndoProperty =
            CanUndoPropertyKey.DependencyProperty;

        /// <summary>
        /// Null while the mode is None or Freehand, so every canvas mouse and text handler does
        /// nothing; freehand ink then comes from the InkCanvas itself.
        /// </summary>
        private DrawingTool _currentDrawingTool;

        /// <summary>
        /// Constructor
        /// </summary>
        public DrawingUserControl()
        {
            this.InitializeComponent();
            // Every stroke change, from drawing, tools, Undo or Clear, passes through this
            // handler, which keeps CanUndo in step with the collection.
            this._inkCanvas.Strokes.StrokesChanged += Strokes_StrokesChanged;
        }

        #region Public Methods

        /// <summary>
        /// Drawing mode.
        /// </summary>
        public DrawingMode DrawingMode
        {
            get { return (DrawingMode)GetValue(DrawingModeProperty); }
            set { SetValue(DrawingModeProperty, value); }
        }

        private static void OnDrawingModeChanged(DependencyObject d,
           DependencyPropertyChangedEventArgs e)
        {
            ((DrawingUserControl)d).OnDrawingModeChanged(e);
        }

        /// <summary>
        /// This is called when the DrawingMode property changes.
        /// </summary>
        /// <param name="e">Event data for the event.</param>
        protected virtual void OnDrawingModeChanged(
           DependencyPropertyChangedEventArgs e)
        {
            // A new tool instance is built on each mode change, so any preview shape an unfinished
            // drag left on the canvas stays with the old tool and is never removed by it.
            DrawingMode mode = this.DrawingMode;
            switch (mode)
            {
                case DrawingMode.None:
                case DrawingMode.Freehand:
                    _currentDrawingTool = null;
                    break;
                case DrawingMode.Ellipse:
                    _currentDrawingTool = new EllipseDrawingTool(_canvas, _inkCanvas);
                    break;
                case DrawingMode.Rectangle:
                    _currentDrawingTool = new RectangleDrawingTool(_canvas, _inkCanvas);
                    break;
                case DrawingMode.Line:
                    _currentDrawingTool = new LineDrawingTool(_canvas, _inkCanvas);
                    break;
                case DrawingMode.Arrow:
                    _currentDrawingTool = new ArrowDrawingTool(_canvas, _inkCanvas);
                    break;
            }

            // Attributes are rebuilt after the switch because FitToCurve depends on the new mode.
            ResetDefaultDrawingAttributes();
        }

        /// <summary>
        /// Native width.
        /// </summary>
        public double NativeWidth
        {
            get { return (double)GetValue(NativeWidthProperty); }
            set { SetValue(NativeWidthProperty, value); }
        }

        private static void OnNativeWidthChanged(DependencyObject d,
           DependencyPropertyChangedEventArgs e)
        {
            ((DrawingUserControl)d).OnNativeWidthChanged(e);
        }

        /// <summary>
        /// This is called when the NativeWidth property changes.
        /// </summary>
        /// <param name="e">Event data for the event.</param>
        protected virtual void OnNativeWidthChanged(
           DependencyPropertyChangedEventArgs e)
        {
            UpdateCanvasLayoutTransforms(this.RenderSize);
        }

        private static object CoerceNativeWidthValue(DependencyObject d, object value)
        {
            double width = (double)value;

            // Zero or negative sizes become double.Epsilon so the scale division never divides by
            // zero; with it the scale factor becomes huge rather than infinite or NaN.
            if (width <= 0)
                width = double.Epsilon;

            return width;
        }

        /// <summary>
        /// Native height.
        /// </summary>
        public double NativeHeight
        {
            get { return (double)GetValue(NativeHeightProperty); }
            set { SetValue(NativeHeightProperty, value); }
        }

        private static void OnNativeHeightChanged(DependencyObject d,
           DependencyPropertyChangedEventArgs e)
        {
            ((DrawingUserControl)d).OnNativeHeightChanged(e);
        }

        /// <summary>
        /// This is called when the NativeHeight property changes.
        /// </summary>
        /// <param name="e">Event data for the event.</param>
        protected virtual void OnNativeHeightChanged(
           DependencyPropertyChangedEventArgs e)
        {
            UpdateCanvasLayoutTransforms(this.RenderSize);
        }

        private static object CoerceNativeHeightValue(DependencyObject d, object value)
        {
            double height = (double)value;

            // Same guard as NativeWidth: a non-positive height would make the vertical scale
            // infinite or negative.
            if (height <= 0)
                height = double.Epsilon;

            return height;
        }

        /// <summary>
        /// Scale (zoom + / zoom -)..
        /// </summary>
        public double Scale
        {
            get { return (double)GetValue(ScaleProperty); }
            set { SetValue(ScaleProperty, value); }
        }

        private static void OnScaleChanged(DependencyObject d,
           DependencyPropertyChangedEventArgs e)
        {
            ((DrawingUserControl)d).OnScaleChanged(e);
        }

        /// <summary>
        /// This is called when the Scale property changes.
        /// </summary>
        /// <param name="e">Event data for the event.</param>
        protected virtual void OnScaleChanged(
           DependencyPropertyChangedEventArgs e)
        {
            UpdateCanvasLayoutTransforms(this.RenderSize);
        }

        /// <summary>
        /// Drawing color and builds the default drawing attribute.
        /// </summary>
        public Color Color
        {
            get { return (Color)GetValue(ColorProperty); }
            set { SetValue(ColorProperty, value); }
        }

        private static void OnColorChanged(DependencyObject d,
           DependencyPropertyChangedEventArgs e)
        {
            ((DrawingUserControl)d).OnColorChanged(e);
        }

        /// <summary>
        /// This is called when the Color property changes.
        /// </summary>
        /// <param name="e">Event data for the event.</param>
        protected virtual void OnColorChanged(
           DependencyPropertyChangedEventArgs e)
        {
            ResetDefaultDrawingAttributes();
        }

        /// <summary>
        /// A property indicating if anything exist to undo.
        /// </summary>
        public bool CanUndo
        {
            get { return (bool)GetValue(CanUndoProperty); }
        }

        /// <summary>
        /// Set CanUndo value.
        /// </summary>
        /// <param name="value">A value indicating if anything exist to undo.</param>
        protected void SetCanUndo(bool value)
        {
            SetValue(CanUndoPropertyKey, value);
        }

        /// <summary>
        /// Removes the last stroke added.
        /// </summary>
        public void Undo()
        {
            // Undo removes the last stroke in the collection, whether it came from freehand ink or
            // a shape tool, since both land in the same StrokeCollection.
            int strokeCount = _inkCanvas.Strokes.Count;
            if (strokeCount > 0)
            {
                _inkCanvas.Strokes.RemoveAt(strokeCount - 1);
            }
        }

        /// <summary>
        /// Clear all strokes.
        /// </summary>
        public void Clear()
        {
            _inkCanvas.Strokes.Clear();
        }

        #endregion

        #region Protected Methods

        protected override void OnRenderSizeChanged(SizeChangedInfo sizeInfo)
        {
            base.OnRenderSizeChanged(sizeInfo);
            // The new size is passed in because RenderSize may not be updated yet when the
            // transforms are rebuilt here.
            UpdateCanvasLayoutTransforms(sizeInfo.NewSize);
        }

        #endregion

        #region Event Handlers

        private void _canvas_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            if (_currentDrawingTool != null)
            {
                // Focus on the canvas lets keyboard text reach the TextInput handler that forwards
                // to the tool.
                _canvas.Focus();
                _currentDrawingTool.OnMouseLeftButtonDown(e);
            }
        }

        private void _canvas_MouseMove(object sender, MouseEventArgs e)
        {
            if (_currentDrawingTool != null)
            {
                _currentDrawingTool.MouseMove(e);
            }
        }

        private void _canvas_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            if (_currentDrawingTool != null)
            {
                _currentDrawingTool.MouseLeftButtonUp(e);
            }
        }

        private void _canvas_TextInput(object sender, TextCompositionEventArgs e)
        {
            if (_currentDrawingTool != null)
            {
                _currentDrawingTool.TextInput(e);
            }
        }

        private void _canvas_LostMouseCapture(object sender, MouseEventArgs e)
        {
            if (_currentDrawingTool != null)
            {
                _currentDrawingTool.LostMouseCapture(e);
            }
        }

        private void _grid_SizeChanged(object sender, SizeChangedEventArgs e)
        {
            // Clipping to the grid bounds keeps zoomed content from painting outside the control
            // when Scale is above one.
            this._grid.Clip = new RectangleGeometry(new Rect(e.NewSize));
        }

        private void Strokes_StrokesChanged(object sender, StrokeCollectionChangedEventArgs e)
        {
            // Raised for every change, including Undo and Clear, not only for new drawing.
            ProFit.DataTracking.TrackData.HLSActionTaken("Drawing Tools Used");
            SetCanUndo((_inkCanvas.Strokes.Count > 0));
        }

        #endregion

        #region Private Methods

        /// <summary>
        /// Builds and sets the default DrawingAttributes we use for all drawings.
        /// </summary>
        private void ResetDefaultDrawingAttributes()
        {
            // A fresh instance is built each time; strokes already drawn keep a reference to the
            // old one, so a colour change affects only strokes drawn later.
            DrawingAttributes drawingAttributes = new DrawingAttributes();
            drawingAttributes.Color = this.Color;
            // Curve fitting smooths only freehand ink; line, rectangle and arrow strokes built
            // from few points would otherwise be bent into curves.
            drawingAttributes.FitToCurve = this.DrawingMode == DrawingMode.Freehand;

            _inkCanvas.DefaultDrawingAttributes = drawingAttributes;
        }

        /// <summary>
        /// Update scale transform for both canvas' to match the control's current size.
        /// </summary>
        /// <param name="renderSize">The control's current size.</param>
        private void UpdateCanvasLayoutTransforms(Size renderSize)
        {
            // Both canvases share one transform so shape previews and ink stay aligned. Example:
            // RenderSize 1000x250, native 500x500, Scale 2 gives ScaleX 4 and ScaleY 1.
            ScaleTransform transform =
                new ScaleTransform((renderSize.Width / this.NativeWidth) * this.Scale,
                                   (renderSize.Height / this.NativeHeight) * this.Scale);

            this._canvas.LayoutTransform = transform;
            this._inkCanvas.LayoutTransform = transform;
        }

        #endregion

    }
}
