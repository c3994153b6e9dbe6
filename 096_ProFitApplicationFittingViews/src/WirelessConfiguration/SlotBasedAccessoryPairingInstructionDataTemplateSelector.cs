/*
 * Chooses the pairing-instruction template by item type and looks up the single-slot or dual-slot
 * template in the container's resources. Other items, and containers that are not
 * FrameworkElements, get null.
 */
using System.Windows;
using System.Windows.Controls;

namespace ProFit.Application.FittingViews.WirelessConfiguration
{
    public class SlotBasedAccessoryPairingInstructionDataTemplateSelector : DataTemplateSelector
    {
        public override DataTemplate SelectTemplate(object item, DependencyObject container)
        {
            var frameworkElement = container as FrameworkElement;

            if (frameworkElement == null)
                return null;

            DataTemplate dataTemplate;

            // The checks run in order, so an item that is of both types gets the single-slot
            // template, and FindResource throws if a key cannot be found.
            if (item is AccessoryPairingInstructions)
                dataTemplate = frameworkElement.FindResource("SingleSlotBasedAccessoryInstructions") as DataTemplate;
            else if (item is DualRemoteSlotBasedAccessoryPairingInstructions)
                dataTemplate = frameworkElement.FindResource("DualSlotBasedAccessoryInstructions") as DataTemplate;
            else
                dataTemplate = null;

            return dataTemplate;
        }
    }
}
