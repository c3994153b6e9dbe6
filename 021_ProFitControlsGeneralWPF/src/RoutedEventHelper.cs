using System.Windows;

namespace ProFit.Controls.General.WPF
{
    // Define a helper class for raising Routed Events
    internal static class RoutedEventHelper
    {
        /// <summary>
        /// Raises an event on a given target
        /// </summary>
        /// <param name="target">The target of the event</param>
        /// <param name="args">The arguments that specify the event</param>
        public static void RaiseEvent(DependencyObject target, RoutedEventArgs args)
        {
            // Covers both WPF routed-event hosts. Any other DependencyObject is ignored without an
            // error.
            if (target is UIElement)
                (target as UIElement).RaiseEvent(args);
            else if (target is ContentElement)
                (target as ContentElement).RaiseEvent(args);
        }

        /// <summary>
        /// Provides a generic mechanism for attaching an event handler to an element that provides routed events.
        /// </summary>
        /// <param name="element">Element to attach the handler to</param>
        /// <param name="routedEvent">The event of interest</param>
        /// <param name="handler">The handler to add</param>
        public static void AddHandler(DependencyObject element,
            RoutedEvent routedEvent, System.Delegate handler)
        {
            // Only UIElement and ContentElement have AddHandler. Any other element is left
            // unchanged.
            var uiElement = element as UIElement;
            if (uiElement != null)
            {
                uiElement.AddHandler(routedEvent, handler);
                return;
            }

            var contentElement = element as ContentElement;
            if (contentElement != null)
            {
                contentElement.AddHandler(routedEvent, handler);
                return;
            }
        }

        /// <summary>
        /// Provides a generic mechanism for removing an attached event handler from an element that provides routed events.
        /// </summary>
        /// <param name="element">Element to attach the handler to</param>
        /// <param name="routedEvent">The event of interest</param>
        /// <param name="handler">The handler to remove</param>
        public static void RemoveHandler(DependencyObject element,
            RoutedEvent routedEvent, System.Delegate handler)
        {
            // Matches AddHandler. A handler must be removed with the same event and the same
            // delegate that were added.
            var uiElement = element as UIElement;
            if (uiElement != null)
            {
                uiElement.RemoveHandler(routedEvent, handler);
                return;
            }

            var contentElement = element as ContentElement;
            if (contentElement != null)
            {
                contentElement.RemoveHandler(routedEvent, handler);
                return;
            }
        }
    }
}
