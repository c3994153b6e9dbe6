namespace ProFit.Controls.General.WPF
{
    using System;
    using System.Globalization;
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Media;

    /// <summary>
    /// A ProgressBar with a second value, a second brush and a label. Each setting raises its own
    /// bubbling changed event for templates or ancestors.
    /// </summary>
    public class TwoToneLabeledProgressBar : ProgressBar
    {
        /// <summary>
        /// Label Dependency Property
        /// </summary>
        public static readonly DependencyProperty LabelProperty = DependencyProperty.Register("Label", typeof(string), typeof(TwoToneLabeledProgressBar), new FrameworkPropertyMetadata(string.Empty, FrameworkPropertyMetadataOptions.BindsTwoWayByDefault, OnLabelChanged));
        /// <summary>
        /// LabelChanged Event Routed Event
        /// </summary>
        public static readonly RoutedEvent LabelChangedEvent = EventManager.RegisterRoutedEvent("LabelChanged", RoutingStrategy.Bubble, typeof(RoutedPropertyChangedEventHandler<string>), typeof(TwoToneLabeledProgressBar));

        /// <summary>
        /// Value1 Dependency Property
        /// </summary>
        public static readonly DependencyProperty Value1Property = DependencyProperty.Register("Value1", typeof(double), typeof(TwoToneLabeledProgressBar), new FrameworkPropertyMetadata(0.0, FrameworkPropertyMetadataOptions.BindsTwoWayByDefault, OnValue1Changed));
        /// <summary>
        /// Value1Changed Event Routed Event
        /// </summary>
        public static readonly RoutedEvent Value1ChangedEvent = EventManager.RegisterRoutedEvent("Value1Changed", RoutingStrategy.Bubble, typeof(RoutedPropertyChangedEventHandler<double>), typeof(TwoToneLabeledProgressBar));

        /// <summary>
        /// Value2 Dependency Property
        /// </summary>
        public static readonly DependencyProperty Value2Property = DependencyProperty.Register("Value2", typeof(double), typeof(TwoToneLabeledProgressBar), new FrameworkPropertyMetadata(0.0, FrameworkPropertyMetadataOptions.BindsTwoWayByDefault, OnValue2Changed));
        /// <summary>
        /// Value2Changed Event Routed Event
        /// </summary>
        public static readonly RoutedEvent Value2ChangedEvent = EventManager.RegisterRoutedEvent("Value2Changed", RoutingStrategy.Bubble, typeof(RoutedPropertyChangedEventHandler<double>), typeof(TwoToneLabeledProgressBar));

        /// <summary>
        /// Background2 Dependency Property
        /// </summary>
        public static readonly DependencyProperty Background2Property = DependencyProperty.Register("Background2", typeof(Brush), typeof(TwoToneLabeledProgressBar), new FrameworkPropertyMetadata(Brushes.Transparent, FrameworkPropertyMetadataOptions.BindsTwoWayByDefault, OnBackground2Changed));
        /// <summary>
        /// Background2Changed Event Routed Event
        /// </summary>
        public static readonly RoutedEvent Background2ChangedEvent = EventManager.RegisterRoutedEvent("Background2Changed", RoutingStrategy.Bubble, typeof(RoutedPropertyChangedEventHandler<Brush>), typeof(TwoToneLabeledProgressBar));

        /// <summary>
        /// The static constructor is empty and registers no style key, so the look comes from the
        /// base ProgressBar style unless a Style is set.
        /// </summary>
        static TwoToneLabeledProgressBar()
        {
        }

        /// <summary>
        /// Gets or sets the label
        /// </summary>
        public string Label
        {
            get { return GetValue(LabelProperty)?.ToString(); }
            set { SetValue(LabelProperty, value); }
        }

        /// <summary>
        /// Callback handling internal property change
        /// </summary>
        /// <param name="d">The <see cref="DependencyObject"/> whose property changed</param>
        /// <param name="e">Context information about the change</param>
        private static void OnLabelChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            ((TwoToneLabeledProgressBar)d).OnLabelChanged(e.OldValue?.ToString(), e.NewValue?.ToString());
        }

        /// <summary>
        /// Virtual method executed when the Label property changes
        /// </summary>
        /// <remarks>Raises the LabelChanged event</remarks>
        /// <param name="oldValue">The old Value</param>
        /// <param name="newValue">The new Value</param>
        protected virtual void OnLabelChanged(string oldValue, string newValue)
        {
            RoutedPropertyChangedEventArgs<string> args = new RoutedPropertyChangedEventArgs<string>(oldValue, newValue);
            args.RoutedEvent = TwoToneLabeledProgressBar.LabelChangedEvent;
            this.RaiseEvent(args);
        }

        /// <summary>
        /// Raised when the Label property value changes
        /// </summary>
        public event RoutedEventHandler LabelChanged
        {
            add { this.AddHandler(TwoToneLabeledProgressBar.LabelChangedEvent, value); }
            remove { this.RemoveHandler(TwoToneLabeledProgressBar.LabelChangedEvent, value); }
        }

        /// <summary>
        ///  Gets or sets the first value
        /// </summary>
        public double Value1
        {
            get { return Convert.ToDouble(GetValue(Value1Property), CultureInfo.CurrentCulture); }
            set { SetValue(Value1Property, value); }
        }

        /// <summary>
        /// Callback handling internal property change
        /// </summary>
        /// <param name="d">The <see cref="DependencyObject"/> whose property changed</param>
        /// <param name="e">Context information about the change</param>
        private static void OnValue1Changed(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            ((TwoToneLabeledProgressBar)d).OnValue1Changed(Convert.ToDouble(e.OldValue, CultureInfo.CurrentCulture), Convert.ToDouble(e.NewValue, CultureInfo.CurrentCulture));
        }

        /// <summary>
        /// Virtual method executed when the Value1 property changes
        /// </summary>
        /// <remarks>Raises the Value1Changed event</remarks>
        /// <param name="oldValue">The old Value</param>
        /// <param name="newValue">The new Value</param>
        protected virtual void OnValue1Changed(double oldValue, double newValue)
        {
            // The event carries the old and new values as doubles, in that order.
            RoutedPropertyChangedEventArgs<double> args = new RoutedPropertyChangedEventArgs<double>(oldValue, newValue);
            args.RoutedEvent = TwoToneLabeledProgressBar.Value1ChangedEvent;
            this.RaiseEvent(args);
        }

        /// <summary>
        /// Raised when the Value1 property value changes
        /// </summary>
        public event RoutedEventHandler Value1Changed
        {
            add { this.AddHandler(TwoToneLabeledProgressBar.Value1ChangedEvent, value); }
            remove { this.RemoveHandler(TwoToneLabeledProgressBar.Value1ChangedEvent, value); }
        }

        /// <summary>
        ///  Gets or sets the second value
        /// </summary>
        public double Value2
        {
            get { return Convert.ToDouble(GetValue(Value2Property), CultureInfo.CurrentCulture); }
            set { SetValue(Value2Property, value); }
        }

        /// <summary>
        /// Callback handling internal property change
        /// </summary>
        /// <param name="d">The <see cref="DependencyObject"/> whose property changed</param>
        /// <param name="e">Context information about the change</param>
        private static void OnValue2Changed(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            ((TwoToneLabeledProgressBar)d).OnValue2Changed(Convert.ToDouble(e.OldValue, CultureInfo.CurrentCulture), Convert.ToDouble(e.NewValue, CultureInfo.CurrentCulture));
        }

        /// <summary>
        /// Virtual method executed when the Value2 property changes
        /// </summary>
        /// <remarks>Raises the Value2Changed event</remarks>
        /// <param name="oldValue">The old Value</param>
        /// <param name="newValue">The new Value</param>
        protected virtual void OnValue2Changed(double oldValue, double newValue)
        {
            RoutedPropertyChangedEventArgs<double> args = new RoutedPropertyChangedEventArgs<double>(oldValue, newValue);
            args.RoutedEvent = TwoToneLabeledProgressBar.Value2ChangedEvent;
            this.RaiseEvent(args);
        }

        /// <summary>
        /// Raised when the Value2 property value changes
        /// </summary>
        public event RoutedEventHandler Value2Changed
        {
            add { this.AddHandler(TwoToneLabeledProgressBar.Value2ChangedEvent, value); }
            remove { this.RemoveHandler(TwoToneLabeledProgressBar.Value2ChangedEvent, value); }
        }

        /// <summary>
        /// Gets or sets the Background of the Progress bar
        /// </summary>
        public Brush Background2
        {
            get { return (Brush)GetValue(Background2Property); }
            set { SetValue(Background2Property, value); }
        }

        /// <summary>
        /// Callback handling internal property change
        /// </summary>
        /// <param name="d">The <see cref="DependencyObject"/> whose property changed</param>
        /// <param name="e">Context information about the change</param>
        private static void OnBackground2Changed(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            ((TwoToneLabeledProgressBar)d).OnBackground2Changed((Brush)e.OldValue, (Brush)e.NewValue);
        }

        /// <summary>
        /// Virtual method executed when the Background2 property changes
        /// </summary>
        /// <remarks>Raises the Background2Changed event</remarks>
        /// <param name="oldValue">The old Value</param>
        /// <param name="newValue">The new Value</param>
        protected virtual void OnBackground2Changed(Brush oldValue, Brush newValue)
        {
            // The old or new brush may be null when a binding clears it.
            RoutedPropertyChangedEventArgs<Brush> args = new RoutedPropertyChangedEventArgs<Brush>(oldValue, newValue);
            args.RoutedEvent = TwoToneLabeledProgressBar.Background2ChangedEvent;
            this.RaiseEvent(args);
        }

        /// <summary>
        /// Raised when the Background2 property value changes
        /// </summary>
        public event RoutedEventHandler Background2Changed
        {
            // Like the other events here, this one is exposed as a plain RoutedEventHandler even
            // though it was registered with a generic handler type.
            add { this.AddHandler(TwoToneLabeledProgressBar.Background2ChangedEvent, value); }
            remove { this.RemoveHandler(TwoToneLabeledProgressBar.Background2ChangedEvent, value); }
        }
    }
}
