/*
 * A Menu that generates HighlightMenuItem containers for its items, so every top-level item starts
 * at Depth 0 and creates deeper HighlightMenuItems in turn.
 */
using System.Windows;
using System.Windows.Controls;

namespace ProFit.Controls.General.WPF
{
    [StyleTypedProperty(Property = "ItemContainerStyle", StyleTargetType = typeof(HighlightMenuItem))]
    public class HighlightMenu : Menu
    {
        protected override bool IsItemItsOwnContainerOverride(object item)
        {
            return item is HighlightMenuItem || item is Separator;
        }

        protected override DependencyObject GetContainerForItemOverride() 
        {
            return new HighlightMenuItem();
        }
    }
}
