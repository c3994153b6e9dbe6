/*
 * Picks the link icon brush for a memory button from three bound side values, taken in order. The
 * first two sides are combined through SideHelper.GetIntersection. When the third is not Binaural,
 * the result is combined again with that side's opposite. A Left result gives the blue brush, a
 * Right result the red one, and any other result or malformed input gives the neutral brush.
 */
using System.Windows.Data;
using ProFit.Application.FittingViews.Memories;
using ProFit.Framework.Components;

namespace ProFit.Application.FittingViews.UpperGraphs
{
    public class LinkedPresetIconConverter : IMultiValueConverter
    {
        public LinkedPresetIconConverter()
        {

            // Brushes are looked up once, at construction; TryFindResource returns null for a
            // missing key, so the property stays null unless set afterwards.
            OnRight = (System.Windows.Media.DrawingBrush)System.Windows.Application.Current.TryFindResource("fathomRedLinkIcon");
            OnLeft = (System.Windows.Media.DrawingBrush)System.Windows.Application.Current.TryFindResource("fathomBlueLinkIcon");
            Default = (System.Windows.Media.DrawingBrush)System.Windows.Application.Current.TryFindResource("fathomNeutralLinkIcon");
        }
        
        public System.Windows.Media.DrawingBrush Default { get; set; }
        public System.Windows.Media.DrawingBrush OnRight { get; set; }
        public System.Windows.Media.DrawingBrush OnLeft { get; set; }

        public object Convert(object[] values, System.Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            if (values != null && values.Length == 3 && values[0] is FittingSide 
                && values[1] is FittingSide 
                && values[2] is FittingSide)
            {
                var minSides = new SideHelper((FittingSide)values[0]);
                var intersection = minSides.GetIntersection((FittingSide)values[1]);
                // A Binaural third value leaves the intersection of the first two unchanged.
                if ((FittingSide)values[2] != FittingSide.Binaural)
                {
                    intersection = new SideHelper(((FittingSide)values[2]).OtherSide()).GetIntersection(intersection);
                }

                if (intersection == FittingSide.Left)
                {
                    return OnLeft;
                } 
                else if (intersection == FittingSide.Right)
                {
                    return OnRight;
                }
                else
                {
                    return Default;
                }
            }
            else
            {
                // Fewer or more than three values, or any value that is not a FittingSide, yields
                // Default instead of throwing.
                return Default;
            }
        }

        public object[] ConvertBack(object value, System.Type[] targetTypes, object parameter, System.Globalization.CultureInfo culture)
        {
            throw new System.NotImplementedException();
        }
    }
}
