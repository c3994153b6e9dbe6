using System;
using System.Linq;
using System.Windows.Data;
using System.Windows;
using ProFit.Framework.Components;
using ProFit.Application.FittingViews.Memories;

namespace ProFit.Application.FittingViews.UpperGraphs
{
    /// <summary>
    /// Converts a set of values to a Visibility instance. Use this converter 
    /// to determine visibility of a memory button in the memory bar. 
    /// When the memory bar state is LinkBoth (IMC2.0) or Linked(IMC1.0) then set the visibility to unlinked
    /// When the left is Off and the right is On then hide the left button
    /// When the left is On and the right is Off then hide the right button
    /// </summary>
    /// <remarks>
    /// This is a fairly involved method of boolean operations on what are effectively 6 binary variables.
    /// If you think your head is going to explode from debugging these, try drawing a ven diagram of the possible states.
    /// </remarks>
    public class LinkedMemoryVisibilityConverter : IMultiValueConverter
    {
        public LinkedMemoryVisibilityConverter()
        {

            OnTrue = Visibility.Visible;
            OnFalse = Visibility.Collapsed;
        }

        public Visibility OnTrue { get; set; }
        public Visibility OnFalse { get; set; }

        public object Convert(object[] values, System.Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            if (values != null && values.Length == 3 && 
                values[0] is FittingSide && 
                values[1] is FittingSide && 
                values[2] is FittingSide)
            {
                // The values are taken in this order: left sides, right sides, then the linking
                // style. The binding must supply them in that order.
                FittingSide left = (FittingSide) values[0], right = (FittingSide) values[1], memoryLinkingStyle = (FittingSide) values[2];

                var vizSides = new SideHelper(left);
                FittingSide visibleSides = vizSides.GetIntersection(right);
                if (memoryLinkingStyle != FittingSide.Binaural)
                {
                    // When the linking style names one side, only the side opposite that style can
                    // remain visible.
                    visibleSides = new SideHelper(memoryLinkingStyle.OtherSide()).GetIntersection(visibleSides);
                }

                // The button is hidden only when the intersection still covers both sides. Any
                // single-side or empty result makes it visible.
                return visibleSides != FittingSide.Binaural ? OnTrue : OnFalse;
            }
            else
            {
                // Input with the wrong count or type hides the button.
                return OnFalse;
            }
        }
        public object[] ConvertBack(object value, System.Type[] targetTypes, object parameter, System.Globalization.CultureInfo culture)
        {
            throw new System.NotImplementedException();
        }
    }
}
