/*
 * Time-spent entry for one memory, built on the indexed mapping, with a bindable enabled flag that
 * starts true and can only be changed from inside the assembly.
 */
namespace ProFit.Application.FittingViews.DataLogging
{
  public class AverageTimeSpentPerMemory : IndexedDataLoggingMeasuredValueMapping
  {
    private bool _IsEnabled = true;

    /// <summary>
    /// Passing memoryIndex twice makes ExternalIndex and InternalIndex equal, and the base derives
    /// the label as memoryIndex + 1.
    /// </summary>
    public AverageTimeSpentPerMemory(int memoryIndex, double? leftMeasurement, double? rightMeasurement, IMeasurementFormatter formatter)
      : base(memoryIndex, memoryIndex, leftMeasurement, rightMeasurement, formatter)
    {
    }

    public AverageTimeSpentPerMemory(int memoryIndex, FormattedMeasurement? leftFormattedMeasurement, FormattedMeasurement? rightFormattedMeasurement)
      : base(memoryIndex, memoryIndex, leftFormattedMeasurement, rightFormattedMeasurement)
    {
    }

    public bool IsEnabled
    {
      get { return this._IsEnabled; }
      internal set { this.SetProperty(ref this._IsEnabled, value); }
    }
  }
}
