using System;
using System.Windows.Data;
using System.Windows;
using ProFit.Framework.Components;
using ProFit.Application.FittingViews.Memories;

namespace ProFit.Application.FittingViews.UpperGraphs
{
    /// <summary>
    /// Converts a set of values to a Visibility instance. Use this converter 
    /// to determine visibility of a memory button in the memory bar. 
    /// </summary>        
    /*    
            Name                    IMC1.0                    IMC2.0
    ===================================================================     
    
    FRONT                    MemoryLinkingStyle.OneWay   Link Controlled      
    LINKED                   MemoryLinkingStyle.TwoWay   Link Both                                 
    */
    public class MemoryLinkingStyleToVisibilityConverter : IValueConverter
    {
        /// <summary>
        /// This is left unset, so it defaults to Visible, the first value of the Visibility enum.
        /// OnTwoWay defaults to Collapsed.
        /// </summary>
        public Visibility OnOneWay { get; set; }
        public Visibility OnTwoWay { get; set; } = Visibility.Collapsed;

        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            if (value is MemoryLinkingStyle)
            {
                MemoryLinkingStyle style = (MemoryLinkingStyle)value;
                if (style == MemoryLinkingStyle.TwoWay)
                {
                    return OnTwoWay;
                }
                else if (style == MemoryLinkingStyle.OneWay)
                {
                    return OnOneWay;
                }
                // Any style other than Linked or OneWay, or any value that is not a style, returns
                // DoNothing, so the target keeps its current visibility.
                return Binding.DoNothing;
            }
            return Binding.DoNothing;
        }

        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }
}
