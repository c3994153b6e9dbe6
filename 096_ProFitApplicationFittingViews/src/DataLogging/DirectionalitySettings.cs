/*
 * Holds the omni and directional percentage split for one side, plus its display text. When the
 * side has enough measured data, the constructor tops up a total below 100 so the two shares sum
 * to 100; otherwise both shares are zero. The formatted properties go through a
 * PercentMeasurementFormatter built from the same data check, so a side without data shows
 * not-available text.
 */
namespace ProFit.Application.FittingViews.DataLogging
{
  using System;
  using PRINOZO.Common.ComponentFramework.Data;
  using Zenrovio.Shared.Framework.MVVM;

  public class DirectionalitySettings : BaseNotifyPropertyChanged
  {
    public DirectionalitySettings(Side side, int omni, int directional, Func<Side, bool> getWasEnoughDataMeasuredFunc)
    {
      // No warning popup for no data, but show N/A and return 0/0 directional/omni
      this._PercentMeasurementFormatter = new PercentMeasurementFormatter(getWasEnoughDataMeasuredFunc);
      if (getWasEnoughDataMeasuredFunc(side))
      {
        // Ensure that directional/omni total 100%: the larger share takes up the remainder
        int percentData = omni + directional;
        // A total of 0, or of 100 or more, is left unchanged. For example, omni 60 and directional
        // 37 total 97, so omni becomes 63. On a tie such as 48 and 48, directional takes the
        // remainder and becomes 52.
        if (percentData > 0 && percentData < 100)
        {
          if (omni > directional)
          {
            omni = omni + 100 - percentData;
          }
          else
          {
            directional = directional + 100 - percentData;
          }
        }

        this.Side = side;
        this.Omni = omni;
        this.Directional = directional;
      }
      else
      {
        this.Side = side;
        this.Omni = 0;
        this.Directional = 0;
      }
    }

    private readonly PercentMeasurementFormatter _PercentMeasurementFormatter;

    private Side _side;

    public Side Side
    {
      get
      {
        return this._side;
      }

      private set
      {
        this.SetProperty(ref this._side, value);
      }
    }

    private double _directional;

    public double Directional
    {
      get
      {
        return this._directional;
      }

      private set
      {
        this.SetProperty(ref this._directional, value);
      }
    }

    private double _omni;

    public double Omni
    {
      get
      {
        return this._omni;
      }

      private set
      {
        this.SetProperty(ref this._omni, value);
      }
    }

    /// <summary>
    /// Both texts are computed on each read and truncated to whole percent. Changing Omni or
    /// Directional raises no notification for them.
    /// </summary>
    public string FormattedOmniPercent => this._PercentMeasurementFormatter.FormatMeasurement(this.Side, this.Omni);

    public string FormattedDirectionalPercent => this._PercentMeasurementFormatter.FormatMeasurement(this.Side, this.Directional);
  }
}
