/*
 * Registers an inheritable attached Side value that defaults to Side.Unknown, so descendants of an
 * element that sets it read the same Side unless they set their own.
 */
using System.Windows;
using PRINOZO.Common.ComponentFramework.Data;

namespace ProFit.Controls.General.WPF
{
    public static class SideAttachedProperty
    {
        public static readonly DependencyProperty SideProperty =
            DependencyProperty.RegisterAttached("Side",
            typeof(Side), typeof(SideAttachedProperty), new FrameworkPropertyMetadata(Side.Unknown, FrameworkPropertyMetadataOptions.Inherits));

        public static void SetSide(UIElement element, Side value)
        {
            element.SetValue(SideProperty, value);
        }

        public static Side GetSide(UIElement element)
        {
            return (Side)element.GetValue(SideProperty);
        }
    }
}
