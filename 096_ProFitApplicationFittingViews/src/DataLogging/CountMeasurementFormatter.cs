/*
 * Turns a count into display text. A side without enough measured data shows the translated
 * not-available text, a positive value below one half shows a translated less-than-one text, and
 * any other value is rounded to a whole number in the current culture.
 */
namespace ProFit.Application.FittingViews.DataLogging
{
  using System;
  using System.Globalization;
  using PRINOZO.Common.ComponentFramework.Data;
  using ProFit.Framework.Components;

  public class CountMeasurementFormatter : IMeasurementFormatter
  {
    private readonly Func<Side, bool> _getWasEnoughDataMeasuredFunc;

    public CountMeasurementFormatter(Func<Side, bool> getWasEnoughDataMeasuredFunc)
    {
      this._getWasEnoughDataMeasuredFunc = getWasEnoughDataMeasuredFunc;
    }

    public string FormatMeasurement(Side side, double measurement)
    {
      if (!this._getWasEnoughDataMeasuredFunc(side))
      {
        return ProFit.Framework.Components.UITranslator.GetString(UITranslatorStringKeys.StrDatalogUiMsgNotAvailable);
      }

      // Without this branch 0.3 would round to 0 and read as none, while an exact 0 still shows as
      // 0.
      if (measurement > 0 && measurement < 0.5)
      {
        return ProFit.Framework.Components.UITranslator.GetString(UITranslatorStringKeys.StrDatalogCount_LessThan1);
      }

      // Midpoint values round away from zero, so 2.5 becomes 3.
      return Math.Round(measurement, MidpointRounding.AwayFromZero).ToString(CultureInfo.CurrentCulture);
    }
  }
}
