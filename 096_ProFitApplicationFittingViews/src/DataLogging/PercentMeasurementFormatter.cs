/*
 * Formats a percentage for display. A side without enough measured data shows translated
 * not-available text; otherwise the text is the whole-number part followed by a percent sign.
 */
namespace ProFit.Application.FittingViews.DataLogging
{
  using System;
  using System.Globalization;
  using PRINOZO.Common.ComponentFramework.Data;
  using ProFit.Framework.Components;

  public class PercentMeasurementFormatter : IMeasurementFormatter
  {
    private readonly Func<Side, bool> _GetWasEnoughDataMeasuredFunc;

    public PercentMeasurementFormatter(Func<Side, bool> getWasEnoughDataMeasuredFunc)
    {
      this._GetWasEnoughDataMeasuredFunc = getWasEnoughDataMeasuredFunc;
    }

    public string FormatMeasurement(Side side, double measurement)
    {
      if (!this._GetWasEnoughDataMeasuredFunc(side))
      {
        return ProFit.Framework.Components.UITranslator.GetString(UITranslatorStringKeys.StrDatalogUiMsgNotAvailable);
      }

      // Truncation drops the fraction, so 99.9 shows as 99%.
      return string.Format(CultureInfo.CurrentCulture, "{0}%", Math.Truncate(measurement));
    }
  }
}
