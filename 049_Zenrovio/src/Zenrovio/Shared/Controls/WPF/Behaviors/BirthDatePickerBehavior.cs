using System;
using System.Windows;
using System.Windows.Controls;

namespace Zenrovio.Shared.Controls.WPF.Behaviors
{
    /// <summary>
    /// Keeps a date picker to birth dates: a typed date that can't be read, or one before MinDate or
    /// after today, is refused (the picker keeps its last date) and InvalidDateEntered is raised on
    /// the picker. Attaching a handler to the event is what switches the check on.
    /// </summary>
    public static class BirthDatePickerBehavior
    {
        /// <summary>
        /// The earliest birth date accepted.
        /// </summary>
        public static DateTime MinDate { get; } = new DateTime(1900, 1, 1);

        public static readonly RoutedEvent InvalidDateEnteredEvent = EventManager.RegisterRoutedEvent(
            "InvalidDateEntered", RoutingStrategy.Bubble, typeof(RoutedEventHandler), typeof(BirthDatePickerBehavior));

        private static readonly DependencyProperty IsWatchedProperty = DependencyProperty.RegisterAttached(
            "IsWatched", typeof(bool), typeof(BirthDatePickerBehavior), new PropertyMetadata(false));

        public static void AddInvalidDateEnteredHandler(DependencyObject element, RoutedEventHandler handler)
        {
            if (element is DatePicker picker)
            {
                picker.AddHandler(InvalidDateEnteredEvent, handler);
                Watch(picker);
            }
        }

        public static void RemoveInvalidDateEnteredHandler(DependencyObject element, RoutedEventHandler handler)
        {
            (element as UIElement)?.RemoveHandler(InvalidDateEnteredEvent, handler);
        }

        private static void Watch(DatePicker picker)
        {
            if ((bool)picker.GetValue(IsWatchedProperty))
            {
                return;
            }

            picker.SetValue(IsWatchedProperty, true);
            picker.DisplayDateStart = MinDate;
            picker.DisplayDateEnd = DateTime.Today;
            picker.DateValidationError += (sender, e) =>
            {
                e.ThrowException = false;
                picker.RaiseEvent(new RoutedEventArgs(InvalidDateEnteredEvent, picker));
            };
            picker.SelectedDateChanged += (sender, e) =>
            {
                if (picker.SelectedDate is DateTime date && (date < MinDate || date > DateTime.Today))
                {
                    picker.SelectedDate = e.RemovedItems.Count > 0 ? e.RemovedItems[0] as DateTime? : null;
                    picker.RaiseEvent(new RoutedEventArgs(InvalidDateEnteredEvent, picker));
                }
            };
        }
    }
}
