/*
 * Gives true for Left, Right and Binaural. None, Undefined and any other side give false, through
 * the lookup in the base class.
 */
using PRINOZO.Common.ComponentFramework.Data;
using ProFit.Framework.Components;
using System.Windows.Data;

namespace ProFit.Controls.General.WPF
{
    [ValueConversion(typeof(FittingSide), typeof(bool))]
    [ValueConversion(typeof(Side), typeof(bool))]
    public class SideToBoolConverter : SideToObjectConverterBase<bool>
    {
        public SideToBoolConverter()
        {
            OnBinaural = true;
            OnLeft = true;
            OnRight = true;
            OnNone = false;
        }
    }
}
