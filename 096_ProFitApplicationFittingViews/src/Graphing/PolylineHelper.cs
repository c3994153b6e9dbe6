using System.Windows;
using System.Windows.Media;

namespace ProFit.Application.FittingViews.Graphing
{
    /// <summary>
    /// This class is a helper class to attach data points to visual polyline objects.
    /// </summary>
    public static class PolylineHelper
    {
        /// <summary>
        /// Dependency property for polyline points collection.
        /// </summary>
        public static readonly DependencyProperty DataPointsProperty = DependencyProperty.RegisterAttached(
            "DataPoints",
            typeof(object),
            typeof(PolylineHelper),
            new UIPropertyMetadata(null));

        /// <summary>
        /// Dependency property to describe the polyline visibility.
        /// </summary>
        public static readonly DependencyProperty DefaultVisibilityProperty = DependencyProperty.RegisterAttached(
            "DefaultVisibility",
            typeof(Visibility),
            typeof(PolylineHelper),
            new UIPropertyMetadata(Visibility.Visible));

        /// <summary>
        /// Dependency property for when the polyline is enabled.
        /// </summary>
        public static readonly DependencyProperty EnabledStrokeProperty = DependencyProperty.RegisterAttached(
            "EnabledStroke",
            typeof(Brush),
            typeof(PolylineHelper),
            new UIPropertyMetadata());

        /// <summary>
        /// Gets the data points of an object.
        /// </summary>
        /// <param name="obj">Object requested.</param>
        /// <returns>Data points of specified object.</returns>
        public static object GetDataPoints(DependencyObject obj)
        {
            // Returns null when no points have been attached.
            return obj.GetValue(DataPointsProperty);
        }

        /// <summary>
        /// Sets the data points of an object.
        /// </summary>
        /// <param name="obj">Object to set.</param>
        /// <param name="value">New data points.</param>
        public static void SetDataPoints(DependencyObject obj, object value)
        {
            obj.SetValue(DataPointsProperty, value);
        }

        /// <summary>
        /// Gets an objects default visibility.
        /// </summary>
        /// <param name="obj">Object requested.</param>
        /// <returns>Default visibility state for specified object.</returns>
        public static Visibility GetDefaultVisibility(DependencyObject obj)
        {
            // Visible unless set, matching the registered default.
            return (Visibility)obj.GetValue(DefaultVisibilityProperty);
        }

        /// <summary>
        /// Sets an objects default visibility.
        /// </summary>
        /// <param name="obj">Object to set.</param>
        /// <param name="value">New default visibility.</param>
        public static void SetDefaultVisibility(DependencyObject obj, Visibility value)
        {
            obj.SetValue(DefaultVisibilityProperty, value);
        }

        /// <summary>
        /// Gets an objects enabled display state.
        /// </summary>
        /// <param name="obj">Object requested.</param>
        /// <returns>Enabled color display for specified object.</returns>
        public static Brush GetEnabledStroke(DependencyObject obj)
        {
            return (Brush)obj.GetValue(EnabledStrokeProperty);
        }

        /// <summary>
        /// Sets an objects enabled display state.
        /// </summary>
        /// <param name="obj">Object to set.</param>
        /// <param name="value">New enabled display color.</param>
        public static void SetEnabledStroke(DependencyObject obj, Brush value)
        {
            obj.SetValue(EnabledStrokeProperty, value);
        }
    }
}
