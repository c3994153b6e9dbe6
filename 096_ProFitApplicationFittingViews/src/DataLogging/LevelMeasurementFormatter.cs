/*
 * Formats a level for display. A side without enough measured data shows translated not-available
 * text; otherwise the value is rounded to an integer and inserted into a translated format string
 * in the current culture.
 */
namespace ProFit.Application.FittingViews.DataLogging
{
  using System;
  using System.Globalization;
  using PRINOZO.Common.ComponentFramework.Data;
  using ProFit.Framework.Components;

  public class LevelMeasurementFormatter : IMeasurementFormatter
  {
    private readonly Func<Side, bool> _GetWasEnoughDataMeasuredFunc;

    public LevelMeasurementFormatter(Func<Side, bool> getWasEnoughDataMeasuredFunc)
    {
      this._GetWasEnoughDataMeasuredFunc = getWasEnoughDataMeasuredFunc;
    }

    public string FormatMeasurement(Side side, double measurement)
    {
      if (!this._GetWasEnoughDataMeasuredFunc(side))
      {
        return ProFit.Framework.Components.UITranslator.GetString(UITranslatorStringKeys.StrDatalogUiMsgNotAvailable);
      }

      // Convert.ToInt32 rounds half to even, so 62.5 becomes 62 and 63.5 becomes 64.
      return string.Format(CultureInfo.CurrentCulture, ProFit.Framework.Components.UITranslator.GetString(UITranslatorStringKeys.StrDlog_db_Value), Convert.ToInt32(measurement));
    }
  }
}
