/*
 * Chooses a card's DataTemplate by looking up a resource keyed "card_" plus its Layout value,
 * starting from the container. It falls back to the base selector when the card has no layout or
 * no matching template is found.
 */
using System.Windows;
using System.Windows.Controls;

namespace ProFit.Application.FittingViews.AutoFit
{
    internal class AutoFitProgressTemplateSelector : DataTemplateSelector
    {
        #region Overrides

        public override DataTemplate SelectTemplate(object item, DependencyObject container)
        {
            // A direct cast, so any non-null item of another type throws. A null item passes
            // through and is handled by the null check below.
            var card = (AutoFitCardViewModel)item;

            if(card?.Layout == null)
            {
                return base.SelectTemplate(item, container);
            }

            if(container is FrameworkElement frameworkElement)
            {
                // For example, a layout whose text is X gives the key card_X. TryFindResource
                // returns null rather than throwing when nothing matches.
                var template = frameworkElement.TryFindResource($"card_{card.Layout}") as DataTemplate;
                if(null != template)
                {
                    return template;
                }
            }

            return base.SelectTemplate(card.Layout, container);
        }

        #endregion
    }
}
