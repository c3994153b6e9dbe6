/*
 * Maps sides to brushes from application resources, with Transparent for no side.
 */
using System.Windows;
using System.Windows.Data;
using System.Windows.Media;
using PRINOZO.Common.ComponentFramework.Data;
using ProFit.Framework.Components;

namespace ProFit.Controls.General.WPF
{
    [ValueConversion(typeof(FittingSide), typeof(Brush))]
    [ValueConversion(typeof(Side), typeof(Brush))]
    public class SideToBrushConverter : SideToObjectConverterBase<Brush>, IValueConverter
    {
        public SideToBrushConverter()
        {
            // Application.Current must exist when the converter is built. A missing key gives
            // null, and the base Convert turns a null brush into UnsetValue.
            OnRight = (Brush)System.Windows.Application.Current.TryFindResource("rightSideBrush");
            OnLeft = (Brush)System.Windows.Application.Current.TryFindResource("leftSideBrush");
            OnBinaural = (Brush)System.Windows.Application.Current.TryFindResource("binauralBrush");
            OnNone = Brushes.Transparent;
        }
    }
}
