/*
 * Picks a WPF data template for PiccoloDisplayParameter items: parameters with child elements get
 * the expanding template, and others get the plain one.
 */
using System.Windows;
using System.Windows.Controls;
using ProFit.Application.TechnicalToolbox.Entity;

namespace ProFit.Application.TechnicalToolbox
{
    public class PiccoloDisplayParameterDataTemplateSelector : DataTemplateSelector
    {
        public override DataTemplate SelectTemplate(object item, DependencyObject container)
        {
            if (container is FrameworkElement element && item is PiccoloDisplayParameter param)
            {
                if (param.HasElements)
                {
                    // FindResource searches up from the container through the element tree to
                    // application resources, and throws if the key is not found.
                    return element.FindResource("expandingPiccoloDisplayParameterTemplate") as DataTemplate;
                }
                else
                {
                    return element.FindResource("piccoloDisplayParameterTemplate") as DataTemplate;
                }
            }

            // Items of other types, or non-FrameworkElement containers, get no template from this
            // selector.
            return null;
        }
    }
}
