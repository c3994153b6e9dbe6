using System.ComponentModel;
using System.Windows;
using System.Windows.Automation.Peers;
using System.Windows.Controls.Primitives;
using System.Windows.Media;

namespace ProFit.Controls.General.WPF
{
    /// <summary>
    /// Repeating button whose look is supplied as one brush per state. This class only stores the
    /// brushes; choosing which one to paint is left to the style or template.
    /// </summary>
    public class ArtworkButton : RepeatButton
    {
        /// <summary>
        /// Dependancy property. Defines the brush to use when paining the button normally.
        /// </summary>
        public static readonly DependencyProperty NormalBrushProperty = DependencyProperty.Register("NormalBrush", typeof (Brush), typeof (ArtworkButton), new FrameworkPropertyMetadata(null, FrameworkPropertyMetadataOptions.AffectsRender));

        /// <summary>
        /// Dependancy property. Defines the brush to use when painting the button when the mouse is over it.
        /// </summary>
        public static readonly DependencyProperty OverBrushProperty = DependencyProperty.Register("OverBrush", typeof(Brush), typeof(ArtworkButton), new FrameworkPropertyMetadata(null, FrameworkPropertyMetadataOptions.AffectsRender));

        /// <summary>
        /// Dependancy property. Defines the brush to use when painting the button when it has keyboard focus.
        /// </summary>
        public static readonly DependencyProperty FocusBrushProperty = DependencyProperty.Register("FocusBrush", typeof(Brush), typeof(ArtworkButton), new FrameworkPropertyMetadata(null, FrameworkPropertyMetadataOptions.AffectsRender));

        /// <summary>
        /// Dependancy property. Defines the brush to use when painting the button when the mouse is over it, and it has keyboard focus.
        /// </summary>
        public static readonly DependencyProperty OverFocusBrushProperty = DependencyProperty.Register("OverFocusBrush", typeof(Brush), typeof(ArtworkButton), new FrameworkPropertyMetadata(null, FrameworkPropertyMetadataOptions.AffectsRender));

        /// <summary>
        /// Dependancy property. Defines the brush to use when the button is pressed.
        /// </summary>
        public static readonly DependencyProperty DownBrushProperty = DependencyProperty.Register("DownBrush", typeof(Brush), typeof(ArtworkButton), new FrameworkPropertyMetadata(null, FrameworkPropertyMetadataOptions.AffectsRender));

        /// <summary>
        /// Dependancy property. Defines the brush to use when the button is pressed and the mouse is over it.
        /// </summary>
        public static readonly DependencyProperty DownOverBrushProperty = DependencyProperty.Register("DownOverBrush", typeof(Brush), typeof(ArtworkButton), new FrameworkPropertyMetadata(null, FrameworkPropertyMetadataOptions.AffectsRender));

        /// <summary>
        /// Dependancy property. Defines the brush to use when the button is pressed and has keyboard focus.
        /// </summary>
        public static readonly DependencyProperty DownFocusBrushProperty = DependencyProperty.Register("DownFocusBrush", typeof(Brush), typeof(ArtworkButton), new FrameworkPropertyMetadata(null, FrameworkPropertyMetadataOptions.AffectsRender));

        /// <summary>
        /// Dependancy property. Defines the brush to use when the button is presses and the mouse is over it, and it has keyboard focus.
        /// </summary>
        public static readonly DependencyProperty DownOverFocusBrushProperty = DependencyProperty.Register("DownOverFocusBrush", typeof(Brush), typeof(ArtworkButton), new FrameworkPropertyMetadata(null, FrameworkPropertyMetadataOptions.AffectsRender));

        /// <summary>
        /// Dependancy property. Defines the brush to use when the button is disabled.
        /// </summary>
        public static readonly DependencyProperty DisabledBrushProperty = DependencyProperty.Register("DisabledBrush", typeof(Brush), typeof(ArtworkButton), new FrameworkPropertyMetadata(null, FrameworkPropertyMetadataOptions.AffectsRender));

        /// <summary>
        /// Gets or sets the brush to use when paining the button normally.
        /// </summary>
        [Category("Brushes")]
        public Brush NormalBrush
        {
            // The cast holds because the property is registered with type Brush; it returns null
            // until a brush is assigned, since the registered default is null.
            get { return (Brush) GetValue(NormalBrushProperty); }
            // AffectsRender on the metadata means any change here invalidates rendering, so a new
            // brush shows at once without a manual refresh.
            set { SetValue(NormalBrushProperty, value); }
        }

        /// <summary>
        /// Gets or sets the brush to use when painting the button when the mouse is over it.
        /// </summary>
        [Category("Brushes")]
        public Brush OverBrush
        {
            // Null by default; whatever picks the brush for the mouse-over state must allow for
            // none being set.
            get { return (Brush) GetValue(OverBrushProperty); }
            set { SetValue(OverBrushProperty, value); }
        }

        /// <summary>
        /// Gets or sets the brush to use when painting the button when it has keyboard focus.
        /// </summary>
        [Category("Brushes")]
        public Brush FocusBrush
        {
            // Null by default, like every brush on this button; a focus look only appears once one
            // is assigned.
            get { return (Brush) GetValue(FocusBrushProperty); }
            set { SetValue(FocusBrushProperty, value); }
        }

        /// <summary>
        /// Gets or sets the brush to use when painting the button when the mouse is over it, and it has keyboard focus.
        /// </summary>
        [Category("Brushes")]
        public Brush OverFocusBrush
        {
            // Covers the combined state of mouse-over with keyboard focus, which is separate from
            // OverBrush and FocusBrush and is not built from them here.
            get { return (Brush) GetValue(OverFocusBrushProperty); }
            set { SetValue(OverFocusBrushProperty, value); }
        }

        /// <summary>
        /// Gets or sets the brush to use when the button is pressed.
        /// </summary>
        [Category("Brushes")]
        public Brush DownBrush
        {
            // Pressed state with neither mouse-over nor focus; the three combined pressed brushes
            // below are independent values.
            get { return (Brush) GetValue(DownBrushProperty); }
            set { SetValue(DownBrushProperty, value); }
        }

        /// <summary>
        /// Gets or sets the brush to use when the button is pressed and the mouse is over it.
        /// </summary>
        [Category("Brushes")]
        public Brush DownOverBrush
        {
            // Independent of OverBrush and DownBrush; setting those two does not fill in this one.
            get { return (Brush) GetValue(DownOverBrushProperty); }
            set { SetValue(DownOverBrushProperty, value); }
        }

        /// <summary>
        /// Gets or sets the brush to use when the button is pressed and has keyboard focus.
        /// </summary>
        [Category("Brushes")]
        public Brush DownFocusBrush
        {
            // Independent of FocusBrush and DownBrush and null unless assigned.
            get { return (Brush) GetValue(DownFocusBrushProperty); }
            set { SetValue(DownFocusBrushProperty, value); }
        }

        /// <summary>
        /// Gets or sets the brush to use when the button is pressed and the mouse is over it, and it has keyboard focus.
        /// </summary>
        [Category("Brushes")]
        public Brush DownOverFocusBrush
        {
            // The most specific state, pressed with mouse-over and focus; it is not derived from
            // any of the other brushes.
            get { return (Brush) GetValue(DownOverFocusBrushProperty); }
            set { SetValue(DownOverFocusBrushProperty, value); }
        }

        /// <summary>
        /// Gets or sets the brush to use when the button is disabled.
        /// </summary>
        [Category("Brushes")]
        public Brush DisabledBrush
        {
            // A disabled button is still shown with whatever brush its template takes for this
            // state, which is null until assigned.
            get { return (Brush) GetValue(DisabledBrushProperty); }
            set { SetValue(DisabledBrushProperty, value); }
        }
    }
}
