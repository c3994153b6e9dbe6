/*
 * Usage entry for one memory whose label is the one-based memory number, while MemoryIndex keeps
 * the zero-based index; IsEnabled is a bindable flag that starts true.
 */
namespace ProFit.Application.FittingViews.DataLogging
{
  using System.Globalization;

  public class AverageUsagePerMemory : DataLoggingMeasuredValueMapping
  {
    public AverageUsagePerMemory(int memoryIndex, double? leftMeasurement, double? rightMeasurement, IMeasurementFormatter formatter)
      : base((memoryIndex + 1).ToString(CultureInfo.InvariantCulture), leftMeasurement, rightMeasurement, formatter)
    {
      this.MemoryIndex = memoryIndex;
    }

    internal int MemoryIndex { get; private set; }

    private bool _isEnabled = true;

    public bool IsEnabled
    {
      get { return this._isEnabled; }
      set { this.SetProperty(ref this._isEnabled, value); }
    }
  }
}
