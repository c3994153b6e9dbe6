namespace ProFit.Application.FittingViews.DataLogging
{
  using System.Globalization;

  /// <summary>
  /// A raw value paired with its display text.
  /// </summary>
  public class FormattedMeasurement
  {
    /// <summary>
    /// Create a FormattedMeasurement
    /// </summary>
    /// <param name="measurement">The measurement.</param>
    /// <param name="formattedMeasurement">The formattedMeasurement.</param>
    public FormattedMeasurement(double measurement, string formattedMeasurement)
    {
      this.Measurement = measurement;
      this.Formatted = formattedMeasurement;
    }

    /// <summary>
    /// Create a FormattedMeasurement where you need the default Invariant culture formatting.
    /// </summary>
    /// <param name="measurement">The measurement.</param>
    /// <param name="formattedMeasurement">The formattedMeasurement.</param>
    public FormattedMeasurement(double measurement)
      : this(measurement, measurement.ToString(CultureInfo.InvariantCulture))
    {
    }

    public double Measurement { get; set; }

    public string Formatted { get; set; }
  }
}
