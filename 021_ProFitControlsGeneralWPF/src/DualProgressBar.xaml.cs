using System;
using System.Windows;
using System.Windows.Data;
using System.Windows.Threading;
using Zenrovio.Shared.Controls.WPF;

namespace ProFit.Controls.General.WPF
{
    /// <summary>
    /// Modified ProgressBar to have one progress bar inside another.
    /// </summary>
    [TemplatePart(Name = "PART_Track", Type = typeof(FrameworkElement))]
    [TemplatePart(Name = "PART_Indicator", Type = typeof(FrameworkElement))]
    [TemplatePart(Name = "PART_Indicator2", Type = typeof(FrameworkElement))]
    public class DualProgressBar : System.Windows.Controls.Primitives.RangeBase
    {
        #region Dependency Properties

        public static readonly DependencyProperty IndicatorBrushProperty;
        public static readonly DependencyProperty Indicator2BrushProperty;
        public static readonly DependencyProperty Value2Property;
        public static readonly RoutedEvent Value2ChangedEvent;
        public static readonly DependencyProperty OrientationProperty;

        #endregion

        #region Private Fields

        private FrameworkElement _track;
        private FrameworkElement _indicator;
        private FrameworkElement _indicator2;

        #endregion

        #region Constructors

        static DualProgressBar()
        {
            IndicatorBrushProperty = DependencyProperty.Register(
                "IndicatorBrush",
                typeof(System.Windows.Media.Brush),
                typeof(DualProgressBar),
                new FrameworkPropertyMetadata(null));

            Indicator2BrushProperty = DependencyProperty.Register(
                "Indicator2Brush",
                typeof(System.Windows.Media.Brush),
                typeof(DualProgressBar),
                new FrameworkPropertyMetadata(null, OnIndicator2BrushChanged));

            // Value2 defaults to 0, and the clamp keeps it between Minimum and Maximum.
            Value2Property = DependencyProperty.Register(
                "Value2",
                typeof(double),
                typeof(DualProgressBar),
                new FrameworkPropertyMetadata(
                    (double)0,
                    FrameworkPropertyMetadataOptions.AffectsArrange,
                    OnValue2Changed,
                    CoerceValue2Value));

            // Direct routing means only handlers attached to this control receive the event; it
            // does not bubble.
            Value2ChangedEvent =
                EventManager.RegisterRoutedEvent(
                    "Value2Changed",
                    RoutingStrategy.Direct,
                    typeof(RoutedPropertyChangedEventHandler<double>),
                    typeof(DualProgressBar));

            // Orientation defaults to Horizontal. A change only invalidates measure; indicator
            // lengths are not recomputed until a value, a limit or the track size changes.
            OrientationProperty = DependencyProperty.Register(
                "Orientation",
                typeof(System.Windows.Controls.Orientation),
                typeof(DualProgressBar),
                new FrameworkPropertyMetadata(
                    System.Windows.Controls.Orientation.Horizontal,
                    FrameworkPropertyMetadataOptions.AffectsMeasure,
                    OnOrientationChanged));

            DefaultStyleKeyProperty.OverrideMetadata(
                typeof(DualProgressBar),
                new FrameworkPropertyMetadata(typeof(DualProgressBar)));
        }

        public DualProgressBar()
        {
            var isEnabledToOpacityConverter = new BooleanToDoubleConverter
            {
                OnTrue = 1.0,
                OnFalse = .5
            };

            // Opacity is 1 when IsEnabled is true and 0.5 when it is false. The source is this
            // control's templated parent, not the control itself, so the binding has no source
            // when the control is not part of a template.
            var binding = new Binding
            {
                Mode = BindingMode.OneWay,
                RelativeSource = new RelativeSource(RelativeSourceMode.TemplatedParent),
                Path = new PropertyPath("IsEnabled"),
                Converter = isEnabledToOpacityConverter
            };

            // Any later local Opacity value set on the control replaces this binding.
            SetBinding(OpacityProperty, binding);
        }

        #endregion

        #region Public Properties

        /// <summary>
        /// Gets or sets the brush used to fill the region that indicates the progress status.
        /// </summary>
        /// <remarks>The brush applied to the indicator region visually represents the current progress. By
        /// setting this property, you can customize the color or appearance of the progress indicator to match your
        /// application's theme or design requirements.</remarks>
        public System.Windows.Media.Brush IndicatorBrush
        {
            get { return (System.Windows.Media.Brush)GetValue(IndicatorBrushProperty); }
            set { SetValue(IndicatorBrushProperty, value); }
        }

        /// <summary>
        /// Gets or sets the brush used to render the progress indicator visualization for the second progress bar.
        /// </summary>
        public System.Windows.Media.Brush Indicator2Brush
        {
            get { return (System.Windows.Media.Brush)GetValue(Indicator2BrushProperty); }
            set { SetValue(Indicator2BrushProperty, value); }
        }

        private static void OnIndicator2BrushChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            DualProgressBar pb = (DualProgressBar)d;
            pb.OnIndicator2BrushChanged((System.Windows.Media.Brush)e.OldValue, (System.Windows.Media.Brush)e.NewValue);
        }

        /// <summary>
        /// Empty hook for subclasses; the brush itself is applied by the template.
        /// </summary>
        protected virtual void OnIndicator2BrushChanged(System.Windows.Media.Brush oldValue, System.Windows.Media.Brush newValue)
        {
        }

        /// <summary>
        /// Gets or sets the value shown by the second progress indicator.
        /// </summary>
        /// <remarks>The value is coerced into the range between Minimum and Maximum.</remarks>
        public double Value2
        {
            get { return (double)GetValue(Value2Property); }
            set { SetValue(Value2Property, value); }
        }

        private static void OnValue2Changed(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            DualProgressBar pb = (DualProgressBar)d;
            pb.OnValue2Changed((double)e.OldValue, (double)e.NewValue);
        }

        protected virtual void OnValue2Changed(double oldValue, double newValue)
        {
            // The event is raised before the indicators are resized, so handlers still see the old
            // indicator lengths.
            RoutedPropertyChangedEventArgs<double> e = new(oldValue, newValue)
            {
                RoutedEvent = Value2ChangedEvent
            };

            RaiseEvent(e);

            SetProgressBarIndicatorLength();
        }

        private static object CoerceValue2Value(DependencyObject d, object value)
        {
            System.Windows.Controls.Primitives.RangeBase r = (System.Windows.Controls.Primitives.RangeBase)d;

            double min = r.Minimum;
            double newValue = (double)value;
            // Minimum is checked first. RangeBase keeps Maximum at or above Minimum, so at most
            // one of the two clamps can apply.
            if (newValue < min)
            {
                return min;
            }

            double max = r.Maximum;
            if (newValue > max)
            {
                return max;
            }

            // The incoming boxed value is returned as it is when it is already inside the range.
            return value;
        }

        /// <summary>
        /// Occurs when the Value2 property changes.
        /// </summary>
        public event RoutedEventHandler Value2Changed
        {
            add
            {
                AddHandler(Value2ChangedEvent, value);
            }
            remove
            {
                RemoveHandler(Value2ChangedEvent, value);
            }
        }

        /// <summary>
        /// Gets or sets the orientation of the progress bar.
        /// </summary>
        public System.Windows.Controls.Orientation Orientation
        {
            get { return (System.Windows.Controls.Orientation)GetValue(OrientationProperty); }
            set { SetValue(OrientationProperty, value); }
        }

        private static void OnOrientationChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            DualProgressBar pb = (DualProgressBar)d;
            pb.OnOrientationChanged(e);
        }

        /// <summary>
        /// Empty hook for subclasses, called after Orientation has changed.
        /// </summary>
        protected virtual void OnOrientationChanged(DependencyPropertyChangedEventArgs e)
        {
        }

        /// <summary>
        /// This is null until a template containing PART_Track has been applied.
        /// </summary>
        protected FrameworkElement Track
        {
            get { return _track; }
        }

        #endregion

        #region Private or Protected Members

        /// <summary>
        /// This is called when the template's tree is generated.
        /// </summary>
        public override void OnApplyTemplate()
        {
            base.OnApplyTemplate();

            // A template can be applied more than once. The old track is unhooked so a replaced
            // track no longer drives sizing and handlers do not stack.
            if (_track != null)
            {
                _track.SizeChanged -= OnTrackSizeChanged;
            }

            // All parts are optional. A missing track disables all indicator sizing, and a missing
            // indicator is skipped.
            _track = GetTemplateChild("PART_Track") as FrameworkElement;

            if (_track != null)
            {
                _track.SizeChanged += OnTrackSizeChanged;
            }

            _indicator = GetTemplateChild("PART_Indicator") as FrameworkElement;
            _indicator2 = GetTemplateChild("PART_Indicator2") as FrameworkElement;
        }

        /// <summary>
        /// This method is invoked when the Value property changes.
        /// </summary>
        /// <param name="oldValue">The old value of the Value property.</param>
        /// <param name="newValue">The new value of the Value property.</param>
        protected override void OnValueChanged(double oldValue, double newValue)
        {
            base.OnValueChanged(oldValue, newValue);

            // Runs the Value2 clamp again against the current limits. The result depends only on
            // Minimum and Maximum, not on Value.
            CoerceValue(Value2Property);

            SetProgressBarIndicatorLength();
        }

        /// <summary>
        /// This method is invoked when the Minimum property changes.
        /// </summary>
        /// <param name="oldMinimum">The old value of the Minimum property.</param>
        /// <param name="newMinimum">The new value of the Minimum property.</param>
        protected override void OnMinimumChanged(double oldMinimum, double newMinimum)
        {
            base.OnMinimumChanged(oldMinimum, newMinimum);

            // Coercion does not rerun by itself when a limit moves. Value2 is clamped again here,
            // so raising Minimum above Value2 moves Value2 up to it and raises Value2Changed.
            CoerceValue(Value2Property);

            SetProgressBarIndicatorLength();
        }

        /// <summary>
        /// This method is invoked when the Maximum property changes.
        /// </summary>
        /// <param name="oldMaximum">The old value of the Maximum property.</param>
        /// <param name="newMaximum">The new value of the Maximum property.</param>
        protected override void OnMaximumChanged(double oldMaximum, double newMaximum)
        {
            base.OnMaximumChanged(oldMaximum, newMaximum);

            // Lowering Maximum below Value2 clamps Value2 down to it and raises Value2Changed
            // before the indicators are resized.
            CoerceValue(Value2Property);

            SetProgressBarIndicatorLength();
        }

        /// <summary>
        /// Raised when the track is size changed
        /// </summary>
        protected virtual void OnTrackSizeChanged()
        {
        }

        private void OnTrackSizeChanged(object sender, SizeChangedEventArgs e)
        {
            // Lengths are recomputed before the overridable hook runs, so subclasses see the
            // updated indicator sizes.
            SetProgressBarIndicatorLength();

            OnTrackSizeChanged();
        }

        /// <summary>
        /// Positions the progress bar indicators according current Value and Value2 properties.
        /// </summary>
        private void SetProgressBarIndicatorLength()
        {
            // Before a template is applied nothing is sized. The track's SizeChanged handler
            // recomputes the lengths once real ActualWidth and ActualHeight exist.
            if (_track != null)
            {
                double min = Minimum;
                double max = Maximum;

                if (_indicator != null)
                {
                    double value = Value;
                    // Fraction of the range that Value covers, from 0 at Minimum to 1 at Maximum.
                    // For example, Minimum 0, Maximum 200 and Value 50 give 0.25, so a 400-wide
                    // track gets a 100-wide indicator. When Minimum equals Maximum the division is
                    // skipped and the indicator fills the whole track.
                    double position = max == min ? 1.0 : (value - min) / (max - min);

                    if (Orientation == System.Windows.Controls.Orientation.Horizontal)
                    {
                        _indicator.Width = position * _track.ActualWidth;
                    }
                    else // Vertical - grows from bottom
                    {
                        // Vertical length gets the same +1 as the second indicator, so at Minimum
                        // the indicator is still 1 high, and both bars stay equal when Value
                        // equals Value2.
                        _indicator.Height = position * _track.ActualHeight + 1;
                    }
                }

                if (_indicator2 != null)
                {
                    double value = Value2;
                    // Same scaling as the first indicator, applied to Value2 within the shared
                    // Minimum..Maximum range.
                    double position = max == min ? 1.0 : (value - min) / (max - min);

                    if (Orientation == System.Windows.Controls.Orientation.Horizontal)
                    {
                        _indicator2.Width = position * _track.ActualWidth;
                    }
                    else // Vertical - grows from bottom
                    {
                        _indicator2.Height = position * _track.ActualHeight + 1; // +1 as a workaround for suspect layout rounding issue
                    }
                }
            }
        }

        #endregion
    }
}
