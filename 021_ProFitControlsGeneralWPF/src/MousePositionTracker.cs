/*
 * Attached properties that report each opted-in element's distance from the mouse pointer. Setting
 * IsUsingMouseDistance to true on an element adds a weak reference to it to one static list.
 * Setting IsListeningToMouseMove to true on any UIElement subscribes to that element's
 * PreviewMouseMove. On each such move, every live tracked FrameworkElement gets MouseDistance set
 * to the straight-line distance from the pointer to its centre. Both flags act only on a change to
 * true, and MouseDistance stays at Double.MaxValue until a move reaches an element.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Input;

namespace ProFit.Controls.General.WPF
{
    //
    //  This class is not thread-safe, you have been warned
    //
    public class MousePositionTracker : DependencyObject
    {
        public static readonly DependencyProperty IsListeningToMouseMoveProperty = DependencyProperty.RegisterAttached("IsListeningToMouseMove", typeof(bool), typeof(MousePositionTracker),
            new UIPropertyMetadata(false, new PropertyChangedCallback(ListensToMousePositionPropertyChangedEventHandler)));

        public static readonly DependencyProperty IsUsingMouseDistanceProperty = DependencyProperty.RegisterAttached("IsUsingMouseDistance", typeof(bool), typeof(MousePositionTracker),
            new UIPropertyMetadata(false, new PropertyChangedCallback(IsUsingMouseDistancePropertyChangedEventHandler)));

        /// <summary>
        /// Weak references keep this list from holding elements alive. Entries whose target is
        /// collected, or is not a FrameworkElement, are skipped in the move handler.
        /// </summary>
        private static List<WeakReference> _TrackedElements = new List<WeakReference>();

        public static readonly DependencyProperty MouseDistanceProperty = DependencyProperty.RegisterAttached("MouseDistance", typeof(double), typeof(MousePositionTracker), new UIPropertyMetadata(Double.MaxValue));

        public static bool GetIsListeningToMouseMove(DependencyObject obj)
        {
            return (bool)obj.GetValue(IsListeningToMouseMoveProperty);
        }

        public static void SetIsListeningToMouseMove(DependencyObject obj, bool value)
        {
            obj.SetValue(IsListeningToMouseMoveProperty, value);
        }

        private static void ListensToMousePositionPropertyChangedEventHandler(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            if ((bool)e.NewValue)
            {
                var element = d as UIElement;
                if (element != null)
                {
                    // A change to false does nothing here, so the handler stays attached. Each
                    // later change back to true attaches it again.
                    element.PreviewMouseMove += element_PreviewMouseMove;
                }
            }
        }

        private static void element_PreviewMouseMove(object sender, MouseEventArgs e)
        {
            // Both the pointer and the translated centre are taken relative to the root (null), so
            // they share one coordinate space.
            Point mousePosition = e.GetPosition(null);
            foreach (var trackedElement in _TrackedElements)
            {
                var tracked = trackedElement.Target as FrameworkElement;
                if (tracked != null)
                {
                    // For example, a 100x40 element has offset (50,20). If that maps to (150,120)
                    // with the pointer at (120,80), the differences are 30 and 40, and the
                    // distance is 50.
                    Point offset = new Point(tracked.ActualWidth / 2, tracked.ActualHeight / 2);
                    Point translatedPoint = tracked.TranslatePoint(offset, null);

                    var xDist = translatedPoint.X - mousePosition.X;
                    var yDist = translatedPoint.Y - mousePosition.Y;

                    SetMouseDistance(tracked, Math.Sqrt((xDist * xDist) + (yDist * yDist)));
                }
            }
            // Leaving the event unhandled lets the mouse move continue to its usual handlers.
            e.Handled = false;
        }

        public static bool GetIsUsingMouseDistance(DependencyObject obj)
        {
            return (bool)obj.GetValue(IsUsingMouseDistanceProperty);
        }

        public static void SetIsUsingMouseDistance(DependencyObject obj, bool value)
        {
            obj.SetValue(IsUsingMouseDistanceProperty, value);
        }

        private static void IsUsingMouseDistancePropertyChangedEventHandler(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            if ((bool)e.NewValue)
            {
                // Every change to true adds another reference, so an element switched on twice is
                // updated twice per move.
                _TrackedElements.Add(new WeakReference(d));
            }
        }

        public static double GetMouseDistance(DependencyObject obj)
        {
            return (double)obj.GetValue(MouseDistanceProperty);
        }

        public static void SetMouseDistance(DependencyObject obj, double value)
        {
            obj.SetValue(MouseDistanceProperty, value);
        }
    }
}
