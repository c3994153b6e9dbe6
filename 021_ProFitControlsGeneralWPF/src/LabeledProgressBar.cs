/*
 * A ProgressBar with two extra dependency properties: a double VerticalOrientationValue and a
 * string Label. Each raises its own bubbling routed event when it changes. Both follow the same
 * chain: a static change callback casts the owner and calls a protected virtual handler with the
 * old and new values. That handler builds RoutedPropertyChangedEventArgs and raises the event, so
 * subclasses can override it. Both properties are marked AffectsRender, so a change also schedules
 * a re-render.
 */
using System.Windows;
using System.Windows.Controls;

namespace ProFit.Controls.General.WPF
{
    public class LabeledProgressBar : ProgressBar
    {       
        /// <summary>
        /// Defaults to 0. The callback runs only when the stored value actually changes, so setting
        /// the same number again raises no event.
        /// </summary>
        public static readonly DependencyProperty VerticalOrientationValueProperty =
            DependencyProperty.Register(
                "VerticalOrientationValue",
                typeof(double),
                typeof(LabeledProgressBar),
                new FrameworkPropertyMetadata(
                    0d, 
                    FrameworkPropertyMetadataOptions.AffectsRender,
                    OnVerticalOrientationValueChanged));

        public static readonly RoutedEvent VerticalOrientationValueChangedEvent
            = EventManager.RegisterRoutedEvent(
                "VerticalOrientationValueChanged",
                RoutingStrategy.Bubble,
                typeof(RoutedPropertyChangedEventHandler<double>),
                typeof(LabeledProgressBar));

        /// <summary>
        /// Defaults to an empty string. Changing it from empty to text raises LabelChanged with an
        /// old value of "".
        /// </summary>
        public static readonly DependencyProperty LabelProperty =
            DependencyProperty.Register(
                "Label",
                typeof(string),
                typeof(LabeledProgressBar),
                new FrameworkPropertyMetadata(string.Empty,
                FrameworkPropertyMetadataOptions.AffectsRender,
                OnLabelChanged));

        public static readonly RoutedEvent LabelChangedEvent
            = EventManager.RegisterRoutedEvent(
                "LabelChanged",
                RoutingStrategy.Bubble,
                typeof(RoutedPropertyChangedEventHandler<string>),
                typeof(LabeledProgressBar));

        public double VerticalOrientationValue
        {
            get { return (double)GetValue(VerticalOrientationValueProperty); }
            set { SetValue(VerticalOrientationValueProperty, value); }
        }

        private static void OnVerticalOrientationValueChanged(
            DependencyObject d,
            DependencyPropertyChangedEventArgs e)
        {
            var prop = d as LabeledProgressBar;
            // Forwards to the virtual overload so derived classes can react or suppress the event
            // without re-registering metadata.
            prop.OnVerticalOrientationValueChanged((double)e.OldValue, (double)e.NewValue);
        }

        protected virtual void OnVerticalOrientationValueChanged(double oldValue, double newValue)
        {
            var args = new RoutedPropertyChangedEventArgs<double>(oldValue, newValue)
            {
                RoutedEvent = VerticalOrientationValueChangedEvent
            };

            RaiseEvent(args);
        }

        /// <summary>
        /// Handlers attached through this CLR event receive
        /// RoutedPropertyChangedEventArgs&lt;double&gt; typed as RoutedEventArgs. They must cast it
        /// to read OldValue and NewValue.
        /// </summary>
        public event RoutedEventHandler VerticalOrientationValueChanged
        {
            add { AddHandler(VerticalOrientationValueChangedEvent, value); }
            remove { RemoveHandler(VerticalOrientationValueChangedEvent, value); }
        }

        public string Label
        {
            // A null stored value reads back as null instead of throwing.
            get => GetValue(LabelProperty)?.ToString();
            set => SetValue(LabelProperty, value);
        }

        private static void OnLabelChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var control = d as LabeledProgressBar;
            // Null old or new values are passed on as null strings.
            control.OnLabelChanged(e.OldValue?.ToString(), e.NewValue?.ToString());
        }

        protected virtual void OnLabelChanged(string oldValue, string newValue)
        {
            RoutedPropertyChangedEventArgs<string> args
                = new RoutedPropertyChangedEventArgs<string>(oldValue, newValue);
            args.RoutedEvent = LabelChangedEvent;
            RaiseEvent(args);
        }

        /// <summary>
        /// As with VerticalOrientationValueChanged, handlers must cast the arguments to
        /// RoutedPropertyChangedEventArgs&lt;string&gt; to see both values.
        /// </summary>
        public event RoutedEventHandler LabelChanged
        {
            add => AddHandler(LabelChangedEvent, value);
            remove => RemoveHandler(LabelChangedEvent, value);
        }
    }
}
