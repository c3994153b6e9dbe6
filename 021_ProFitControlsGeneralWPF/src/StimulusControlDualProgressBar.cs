/*
 * A dual progress bar that adds a two-way Steps list of integers to its base control. Any new list
 * assigned to Steps is passed through OnStepsChanged, which raises the bubbling StepsChanged
 * routed event with the old and new lists. Because the change callback only runs when Steps is
 * assigned a new value, editing the current list in place raises no event.
 */
namespace ProFit.Controls.General.WPF
{
    using System;
    using System.Collections.Generic;
    using System.Windows;
    using System.Windows.Controls.Primitives;

    /// <summary>
    /// Declares that the control template is expected to contain a FrameworkElement named
    /// PART_SelectionRange.
    /// </summary>
    [TemplatePart(Name = "PART_SelectionRange", Type = typeof(FrameworkElement))]
    public class StimulusControlDualProgressBar : DigitalVolumeControlDualProgressBar
    {
        // Steps
        public static readonly DependencyProperty StepsProperty = DependencyProperty.Register("Steps",
                                                                                              typeof(List<int>),
                                                                                              typeof(StimulusControlDualProgressBar),
                                                                                              new FrameworkPropertyMetadata(new List<int>(),
                                                                                                                            FrameworkPropertyMetadataOptions.BindsTwoWayByDefault,
                                                                                                                            OnStepsChanged));
        /// <summary>
        /// Bubbles, so an ancestor can handle StepsChanged from any bar inside it.
        /// </summary>
        public static readonly RoutedEvent StepsChangedEvent =
            EventManager.RegisterRoutedEvent("StepsChanged",
                                             RoutingStrategy.Bubble,
                                             typeof(RoutedPropertyChangedEventArgs<List<int>>),
                                             typeof(StimulusControlDualProgressBar));

        public List<int> Steps
        {
            // The default empty list is one instance held by the metadata, so every bar that has
            // not set Steps reads the same list object.
            get { return (List<int>)GetValue(StepsProperty); }
            set { SetValue(StepsProperty, value); }
        }

        private static void OnStepsChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            ((StimulusControlDualProgressBar)d).OnStepsChanged((List<int>)e.OldValue, (List<int>)e.NewValue);
        }


        /// <summary>
        /// Subclasses can override this to react to the change. They must call the base method for
        /// StepsChanged to still be raised.
        /// </summary>
        protected virtual void OnStepsChanged(List<int> oldValue, List<int> newValue)
        {
            RoutedPropertyChangedEventArgs<List<int>> args = new RoutedPropertyChangedEventArgs<List<int>>(oldValue, newValue);
            args.RoutedEvent = StepsChangedEvent;
            this.RaiseEvent(args);
        }

        public event RoutedEventHandler StepsChanged
        {
            // Handlers receive RoutedPropertyChangedEventArgs<List<int>> and can cast to it to
            // read OldValue and NewValue.
            add { this.AddHandler(StepsChangedEvent, value); }
            remove { this.RemoveHandler(StepsChangedEvent, value); }
        }

    }
}
