/*
 * Returns StringTemplate for string items and null for everything else, so only plain text content
 * gets a template from this selector.
 */
using System.Windows;
using System.Windows.Controls;

namespace ProFit.Application.FittingViews.AutoFit
{
    public class StringOnlyTemplateSelector : DataTemplateSelector
    {
        public DataTemplate StringTemplate { get; set; }

        #region Overrides

        public override DataTemplate SelectTemplate(object item, DependencyObject container)
        {
            return item is string ? StringTemplate : null;
        }
        #endregion
    }
}
