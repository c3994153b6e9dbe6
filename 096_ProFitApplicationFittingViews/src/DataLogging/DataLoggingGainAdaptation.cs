/*
 * Gain adaptation values for one frequency with a minimum and a maximum. It is built without a
 * formatter, so both measurements carry null formatted text.
 */
namespace ProFit.Application.FittingViews.DataLogging
{
  public class DataLoggingGainAdaptation : DataLoggingMeasuredValueMapping
  {
    public DataLoggingGainAdaptation(string label, int frequency, double? leftMeasurement, double? rightMeasurement, int minimum, int maximum)
      : base(label, leftMeasurement, rightMeasurement)
    {
      this.Frequency = frequency;
      this.Minimum = minimum;
      this.Maximum = maximum;
    }

    public int Frequency { get; internal set; }

    public int Minimum { get; internal set; }

    public int Maximum { get; internal set; }

    public void RefreshBindings()
    {
      // A null property name signals that every property changed, so bindings re-read Frequency,
      // Minimum and Maximum, whose internal setters raise nothing themselves.
      this.OnPropertyChanged(null);
    }
  }
}
