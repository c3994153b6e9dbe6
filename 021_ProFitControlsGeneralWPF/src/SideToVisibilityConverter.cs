/*
 * Shows the element for any one or two sides and collapses it for no side.
 */
using System.Windows;
using System.Windows.Data;
using PRINOZO.Common.ComponentFramework.Data;
using ProFit.Framework.Components;

namespace ProFit.Controls.General.WPF
{
    [ValueConversion(typeof(FittingSide), typeof(Visibility))]
    [ValueConversion(typeof(Side), typeof(Visibility))]
    public class SideToVisibilityConverter : SideToObjectConverterBase<Visibility>
    {
        public SideToVisibilityConverter()
        {
            OnBinaural = Visibility.Visible;
            OnLeft = Visibility.Visible;
            OnRight = Visibility.Visible;
            // Collapsed, unlike Hidden, also takes the element out of layout.
            OnNone = Visibility.Collapsed;
        }
    }
}
