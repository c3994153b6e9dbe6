using System.Windows;
using System.Windows.Media.Animation;

namespace ProFit.Controls.General.WPF
{
    /// <summary>
    /// Provides the event animation properties.
    /// </summary>
    public class AnimationHelper
    {
        /// <summary>
        /// Identifes the ActiveAnimation dependency property.
        /// </summary>
        public static readonly DependencyProperty ActiveAnimationProperty =
            DependencyProperty.RegisterAttached("ActiveAnimation", typeof(Storyboard), typeof(AnimationHelper),
                new UIPropertyMetadata(null, ActiveAnimationPropertyChanged));

        /// <summary>
        /// Returns the active animation for the specified object.
        /// </summary>
        /// <param name="obj"></param>
        /// <returns></returns>
        public static Storyboard GetActiveAnimation(DependencyObject obj)
        {
            // Attached property: setting a new Storyboard stops the old one and starts the new one
            // on the same element.
            return (Storyboard)obj.GetValue(ActiveAnimationProperty);
        }

        /// <summary>
        /// Sets the active animation for the specified object.
        /// </summary>
        /// <param name="obj"></param>
        /// <param name="value"></param>
        public static void SetActiveAnimation(DependencyObject obj, Storyboard value)
        {
            obj.SetValue(ActiveAnimationProperty, value);
        }

        /// <summary>
        /// Called when the ActiveAnimation dependency property is changed.
        /// </summary>
        /// <param name="d"></param>
        /// <param name="e"></param>
        private static void ActiveAnimationPropertyChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            // Non-FrameworkElement targets only store the value; no animation is started or
            // stopped.
            if (d is not FrameworkElement element)
                return;

            // The old storyboard is stopped first so two animations never drive the same element
            // at once.
            if (e.OldValue is Storyboard oldStoryboard)
                oldStoryboard.Stop(element);

            if (e.NewValue is Storyboard newStoryboard)
                newStoryboard.Begin(element, true);
        }
    }
}
