namespace ProFit.Controls.General.WPF
{
    using System.Windows;

    /// <summary>
    /// Adds a label and separate visibility flags for the two values; each change raises a bubbling
    /// routed event.
    /// </summary>
    public class ThermometersDualProgressBar : DualProgressBar
    {
        /// <summary>
        /// Label Dependency Property
        /// </summary>
        public static readonly DependencyProperty LabelProperty = DependencyProperty.Register(
            "Label",
            typeof(string),
            typeof(ThermometersDualProgressBar),
            new FrameworkPropertyMetadata(string.Empty, FrameworkPropertyMetadataOptions.BindsTwoWayByDefault, OnLabelChanged));

        /// <summary>
        /// LabelChanged Event Routed Event
        /// </summary>
        public static readonly RoutedEvent LabelChangedEvent = EventManager.RegisterRoutedEvent(
            "LabelChanged", RoutingStrategy.Bubble, typeof(RoutedPropertyChangedEventHandler<string>), typeof(ThermometersDualProgressBar));

        /// <summary>
        /// Dependency property representing visibility of the Value property
        /// </summary>
        public static readonly DependencyProperty ValueVisibilityProperty = DependencyProperty.Register(
            "ValueVisibility",
            typeof(Visibility),
            typeof(ThermometersDualProgressBar),
            new FrameworkPropertyMetadata(Visibility.Visible, FrameworkPropertyMetadataOptions.BindsTwoWayByDefault, OnValueVisibilityChanged));

        /// <summary>
        /// ValueVisibilityChanged Event Routed Event
        /// </summary>
        public static readonly RoutedEvent ValueVisibilityChangedEvent = EventManager.RegisterRoutedEvent(
            "ValueVisibilityChanged", RoutingStrategy.Bubble, typeof(RoutedPropertyChangedEventHandler<Visibility>), typeof(ThermometersDualProgressBar));

        /// <summary>
        /// Dependency property representing visibility of the second value
        /// </summary>
        public static readonly DependencyProperty Value2VisibilityProperty = DependencyProperty.Register(
            "Value2Visibility",
            typeof(Visibility),
            typeof(ThermometersDualProgressBar),
            new FrameworkPropertyMetadata(Visibility.Visible, FrameworkPropertyMetadataOptions.BindsTwoWayByDefault, OnValue2VisibilityChanged));

        /// <summary>
        /// Value2VisibilityChanged Event Routed Event
        /// </summary>
        public static readonly RoutedEvent Value2VisibilityChangedEvent = EventManager.RegisterRoutedEvent(
            "Value2VisibilityChanged", RoutingStrategy.Bubble, typeof(RoutedPropertyChangedEventHandler<Visibility>), typeof(ThermometersDualProgressBar));

        /// <summary>
        /// Gets or sets the label
        /// </summary>
        public string Label
        {
            // A null label stays null; otherwise the stored value is converted with ToString.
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
            ((ThermometersDualProgressBar)d).OnLabelChanged(e.OldValue?.ToString(), e.NewValue?.ToString());
        }

        /// <summary>
        /// Virtual method executed when the Label property changes
        /// </summary>
        /// <remarks>Raises the LabelChanged event</remarks>
        /// <param name="oldValue">The old Value</param>
        /// <param name="newValue">The new Value</param>
        protected virtual void OnLabelChanged(string oldValue, string newValue)
        {
            // Raised after the change, carrying both the old and the new label as strings.
            RoutedPropertyChangedEventArgs<string> args = new RoutedPropertyChangedEventArgs<string>(oldValue, newValue);
            args.RoutedEvent = ThermometersDualProgressBar.LabelChangedEvent;
            this.RaiseEvent(args);
        }

        /// <summary>
        /// Raised when the Label property value changes
        /// </summary>
        public event RoutedEventHandler LabelChanged
        {
            // The event is declared with the plain RoutedEventHandler type, while the registered
            // handler type is the generic RoutedPropertyChangedEventHandler. Handlers added here
            // receive the args as a base RoutedEventArgs.
            add { this.AddHandler(ThermometersDualProgressBar.LabelChangedEvent, value); }
            remove { this.RemoveHandler(ThermometersDualProgressBar.LabelChangedEvent, value); }
        }

        /// <summary>
        ///  Gets or sets the visibility of the Value property
        /// </summary>
        public Visibility ValueVisibility
        {
            // Both visibility flags default to Visible and bind two-way by default; this class
            // only stores them and raises events.
            get { return (Visibility)GetValue(ValueVisibilityProperty); }
            set { SetValue(ValueVisibilityProperty, value); }
        }

        /// <summary>
        /// Callback handling internal property change
        /// </summary>
        /// <param name="d">The <see cref="DependencyObject"/> whose property changed</param>
        /// <param name="e">Context information about the change</param>
        private static void OnValueVisibilityChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            ((ThermometersDualProgressBar)d).OnValueVisibilityChanged((Visibility)e.OldValue, (Visibility)e.NewValue);
        }

        /// <summary>
        /// Virtual method executed when the ValueVisibility property changes
        /// </summary>
        /// <remarks>Raises the ValueVisibilityChanged event</remarks>
        /// <param name="oldValue">The old Value</param>
        /// <param name="newValue">The new Value</param>
        protected virtual void OnValueVisibilityChanged(Visibility oldValue, Visibility newValue)
        {
            // Raised only when the value really changes; setting the same visibility again does
            // not call the callback.
            RoutedPropertyChangedEventArgs<Visibility> args = new RoutedPropertyChangedEventArgs<Visibility>(oldValue, newValue);
            args.RoutedEvent = ThermometersDualProgressBar.ValueVisibilityChangedEvent;
            this.RaiseEvent(args);
        }

        /// <summary>
        /// Raised when the ValueVisibility property value changes
        /// </summary>
        public event RoutedEventHandler ValueVisibilityChanged
        {
            add { this.AddHandler(ThermometersDualProgressBar.ValueVisibilityChangedEvent, value); }
            remove { this.RemoveHandler(ThermometersDualProgressBar.ValueVisibilityChangedEvent, value); }
        }

        /// <summary>
        ///  Gets or sets the visibility of the second value
        /// </summary>
        public Visibility Value2Visibility
        {
            get { return (Visibility)GetValue(Value2VisibilityProperty); }
            set { SetValue(Value2VisibilityProperty, value); }
        }

        /// <summary>
        /// Callback handling internal property change
        /// </summary>
        /// <param name="d">The <see cref="DependencyObject"/> whose property changed</param>
        /// <param name="e">Context information about the change</param>
        private static void OnValue2VisibilityChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            ((ThermometersDualProgressBar)d).OnValue2VisibilityChanged((Visibility)e.OldValue, (Visibility)e.NewValue);
        }

        /// <summary>
        /// Virtual method executed when the Value2Visibility property changes
        /// </summary>
        /// <remarks>Raises the Value2VisibilityChanged event</remarks>
        /// <param name="oldValue">The old Value</param>
        /// <param name="newValue">The new Value</param>
        protected virtual void OnValue2VisibilityChanged(Visibility oldValue, Visibility newValue)
        {
            RoutedPropertyChangedEventArgs<Visibility> args = new RoutedPropertyChangedEventArgs<Visibility>(oldValue, newValue);
            args.RoutedEvent = ThermometersDualProgressBar.Value2VisibilityChangedEvent;
            this.RaiseEvent(args);
        }

        /// <summary>
        /// Raised when the Value2Visibility property value changes
        /// </summary>
        public event RoutedEventHandler Value2VisibilityChanged
        {
            add { this.AddHandler(ThermometersDualProgressBar.Value2VisibilityChangedEvent, value); }
            remove { this.RemoveHandler(ThermometersDualProgressBar.Value2VisibilityChangedEvent, value); }
        }
    }
}
