/*
 * Bindable measurement for one side that holds a value of any type and separate display text.
 * Availability means the value is not null, and setting Value raises IsAvailable only when
 * SetProperty reports an actual change.
 */
namespace ProFit.Application.FittingViews.DataLogging
{
  using ProFit.Framework.Components;
  using Zenrovio.Shared.Framework.MVVM;

  public class DataLoggingMeasurement<T> : BaseNotifyPropertyChanged
  {
    public DataLoggingMeasurement(FittingSide side, T measurement, string formattedValue)
    {
      this.Side = side;
      this.Value = measurement;
      this.FormattedValue = formattedValue;
    }

    public FittingSide Side { get; protected set; }

    private bool _isActive;

    private T _value;

    public T Value
    {
      get => this._value;
      set
      {
        if (this.SetProperty(ref this._value, value))
        {
          this.OnPropertyChanged(nameof(DataLoggingMeasurement<T>.IsAvailable));
        }
      }
    }

    /// <summary>
    /// For a non-nullable value type T this is always true, because such a value can never be null.
    /// </summary>
    public bool IsAvailable => this._value != null;

    public bool IsActive
    {
      get => this._isActive;
      set => this.SetProperty(ref this._isActive, value);
    }


    public string FormattedValue { get; protected set; }

    public void Update(T measurement, string formattedValue)
    {
      // always set the Value even if the values are equivalent because we need OnPropertyChanged to occur exactly once
      this.Value = measurement;

      // The formatted text is compared and notified by hand because its setter is protected and
      // raises nothing.
      if (formattedValue != this.FormattedValue)
      {
        this.FormattedValue = formattedValue;
        this.OnPropertyChanged(nameof(DataLoggingMeasurement<T>.FormattedValue));
      }
    }
  }
}
