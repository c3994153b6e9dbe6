/*
 * Picks a DataTemplate for a string item by using the string itself as a resource key, searched
 * from the container element upward through its resource scopes. Null is returned when the item is
 * not a string, the container is not a FrameworkElement, or nothing under that key is a
 * DataTemplate.
 */
using System.Windows;
using System.Windows.Controls;

namespace ProFit.Application.FittingViews.Reports.DeviceGuide
{
    public class IndicatorSoundsDataTemplateSelector : DataTemplateSelector
    {
        #region Public methods

        public override DataTemplate SelectTemplate(object item, DependencyObject container)
        {
            if (!(item is string key))
            {
                return null;
            }

            if (!(container is FrameworkElement element))
            {
                return null;
            }

            return element.TryFindResource(key) as DataTemplate;
        }

        #endregion Public methods
    }
}
