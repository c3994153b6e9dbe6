using ProFit.Framework.Components;
using System;
using System.Globalization;
using System.Windows.Data;

namespace ProFit.Application.FittingViews.FittingGraphs
{
   /// <summary>
   /// Converts input level value to legend string
   /// </summary>
   public class InputLevelToSpeechRegionLegendTextConverter : IValueConverter
   {

      #region IValueConverter Members

      /// <summary>
      /// Converts input level value to legend string
      /// </summary>
      /// <param name="value">Expected value is of type int and is the input level</param>
      /// <returns>Input level string equivalent of input level value</returns>
      public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
      {
         string returnValue = null;
         // Only a non-negative int produces text; null, other types or negative levels return null
         // so the legend shows nothing.
         if (value is int inputLevelDB && inputLevelDB >= 0)
         {
            returnValue = string.Format(CultureInfo.CurrentCulture, UITranslator.GetString(ProFitStringEnums.ProFitStringKeys.S_Footnote_Speech_Region_InputLevel_format), inputLevelDB);
         }

         return returnValue;
      }

      public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
      {
         // One-way binding only; the legend text is never parsed back into a level.
         throw new NotSupportedException();
      }
      #endregion
   }
}
