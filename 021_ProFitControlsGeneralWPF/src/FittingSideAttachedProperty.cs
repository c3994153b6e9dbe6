/*
 * Registers an inheritable attached FittingSide value, so when it is set on an element,
 * descendants read that side unless they set their own. Its default is default(FittingSide).
 */
using System.Windows;
using ProFit.Framework.Components;

namespace ProFit.Controls.General.WPF
{
    public static class FittingSideAttachedProperty
    {
        public static readonly DependencyProperty SideProperty =
            DependencyProperty.RegisterAttached("Side",
            typeof(FittingSide), typeof(FittingSideAttachedProperty), new FrameworkPropertyMetadata(default(FittingSide), FrameworkPropertyMetadataOptions.Inherits));

        public static void SetSide(UIElement element, FittingSide value)
        {
            element.SetValue(SideProperty, value);
        }

        public static FittingSide GetSide(UIElement element)
        {
            return (FittingSide)element.GetValue(SideProperty);
        }
    }
}
