/*
 * Bindable measurement for one side that stores a nullable double and exposes it as a plain double
 * plus an IsAvailable flag. It also carries display text and an active flag for the side that is
 * currently shown.
 */
namespace ProFit.Application.FittingViews.DataLogging
{
  using ProFit.Framework.Components;
  using Zenrovio.Shared.Framework.MVVM;

  public class DataLoggingMeasurement : BaseNotifyPropertyChanged
  {
    public DataLoggingMeasurement(FittingSide side, double? measurement, string formattedValue)
    {
      this.Side = side;
      this._measurement = measurement;
      this.FormattedValue = formattedValue;
    }

    public FittingSide Side { get; protected set; }

    private double? _measurement;

    /// <summary>
    /// A missing measurement reads as 0, so callers have to check IsAvailable to tell no data from
    /// a real zero.
    /// </summary>
    public double Value
    {
      get
      {
        if (_measurement is null)
        {
          return default;
        }

        return this._measurement.Value;
      }
    }

    public bool IsAvailable => this._measurement != null;

    private bool _isActive;

    public bool IsActive
    {
      get => this._isActive;
      set => this.SetProperty(ref this._isActive, value);
    }

    public string FormattedValue { get; protected set; }

    public void Update(double? measurement, string formattedValue)
    {
      // Value and IsAvailable are notified together because both come from the same field, and
      // input that has not changed raises nothing.
      if (measurement != this._measurement)
      {
        this._measurement = measurement;
        this.OnPropertyChanged(nameof(DataLoggingMeasurement.Value));
        this.OnPropertyChanged(nameof(DataLoggingMeasurement.IsAvailable));
      }

      if (formattedValue != this.FormattedValue)
      {
        this.FormattedValue = formattedValue;
        this.OnPropertyChanged(nameof(DataLoggingMeasurement.FormattedValue));
      }
    }
  }
}
