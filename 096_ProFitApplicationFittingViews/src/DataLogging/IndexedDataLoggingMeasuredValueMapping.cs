/*
 * Adds two stored indices to a measured value mapping. The overloads without a label derive it
 * from the external index as a one-based number, while the internal index is stored as given and
 * plays no part in the label.
 */
namespace ProFit.Application.FittingViews.DataLogging
{
  using System.Globalization;

  public class IndexedDataLoggingMeasuredValueMapping : DataLoggingMeasuredValueMapping
  {
    public IndexedDataLoggingMeasuredValueMapping(string label, int externalIndex, int internalIndex, double? leftMeasurement, double? rightMeasurement, IMeasurementFormatter formatter)
      : base(label, leftMeasurement, rightMeasurement, formatter)
    {
      this.ExternalIndex = externalIndex;
      this.InternalIndex = internalIndex;
    }

    public IndexedDataLoggingMeasuredValueMapping(string label, int externalIndex, int internalIndex, FormattedMeasurement? leftFormattedMeasurement, FormattedMeasurement? rightFormattedMeasurement)
      : base(label, leftFormattedMeasurement, rightFormattedMeasurement)
    {
      this.ExternalIndex = externalIndex;
      this.InternalIndex = internalIndex;
    }

    /// <summary>
    /// With externalIndex 2 and internalIndex 5 the label is "3". Raw values go through the
    /// formatter here, whereas the FormattedMeasurement overload below takes ready-made text.
    /// </summary>
    public IndexedDataLoggingMeasuredValueMapping(int externalIndex, int internalIndex, double? leftMeasurement, double? rightMeasurement, IMeasurementFormatter formatter)
      : this((externalIndex + 1).ToString(CultureInfo.InvariantCulture), externalIndex, internalIndex, leftMeasurement, rightMeasurement, formatter)
    {
    }

    public IndexedDataLoggingMeasuredValueMapping(int externalIndex, int internalIndex, FormattedMeasurement? leftFormattedMeasurement, FormattedMeasurement? rightFormattedMeasurement)
      : this((externalIndex + 1).ToString(CultureInfo.InvariantCulture), externalIndex, internalIndex, leftFormattedMeasurement, rightFormattedMeasurement)
    {
    }

    /// <summary>
    /// The two indices are set only at construction, and nothing checks that they agree.
    /// </summary>
    public int ExternalIndex { get; private set; }

    public int InternalIndex { get; private set; }
  }
}
