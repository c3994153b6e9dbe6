/*
 * Pairs a left and a right DataLoggingMeasurement under one label and tracks which side the view
 * shows. Raw-value constructors turn values into display text through an optional
 * IMeasurementFormatter, and RefreshMeasurements does the same again later. The
 * FormattedMeasurement constructors take text that is already formatted and leave the formatter
 * unset, so a later refresh on such an instance produces null text. Setting CurrentSide updates
 * each measurement's IsActive flag and notifies both CurrentSide and CurrentSideMeasurement.
 */
namespace ProFit.Application.FittingViews.DataLogging
{
  using ProFit.Framework.Components;
  using Zenrovio.Shared.Framework.MVVM;

  public class DataLoggingMeasuredValueMapping : BaseNotifyPropertyChanged, ISideSwitchingSupport
  {
    public DataLoggingMeasuredValueMapping(string label, double? leftMeasurement, double? rightMeasurement, IMeasurementFormatter formatter)
    {
      this.Label = label;
      this.Formatter = formatter;
      // A null value or a null formatter gives null formatted text. FittingSide is mapped to the
      // component framework's Side for the formatter call.
      this.LeftMeasurement = new DataLoggingMeasurement(FittingSide.Left, leftMeasurement, leftMeasurement != null ? this.Formatter?.FormatMeasurement(PRINOZO.Common.ComponentFramework.Data.Side.Left, leftMeasurement.Value) : null);
      this.RightMeasurement = new DataLoggingMeasurement(FittingSide.Right, rightMeasurement, rightMeasurement != null ? this.Formatter?.FormatMeasurement(PRINOZO.Common.ComponentFramework.Data.Side.Right, rightMeasurement.Value) : null);
    }

    public DataLoggingMeasuredValueMapping(string label, double? leftMeasurement, double? rightMeasurement)
      : this(label, leftMeasurement, rightMeasurement, null)
    {
    }

    public DataLoggingMeasuredValueMapping(double? leftMeasurement, double? rightMeasurement, IMeasurementFormatter formatter)
      : this(string.Empty, leftMeasurement, rightMeasurement, formatter)
    {
    }

    public DataLoggingMeasuredValueMapping(string label, FormattedMeasurement? leftFormattedMeasurement, FormattedMeasurement? rightFormattedMeasurement)
    {
      this.Label = label;
      // A null FormattedMeasurement gives a measurement with no value and null text, so its
      // IsAvailable is false.
      this.LeftMeasurement = new DataLoggingMeasurement(FittingSide.Left, leftFormattedMeasurement?.Measurement, leftFormattedMeasurement?.Formatted);
      this.RightMeasurement = new DataLoggingMeasurement(FittingSide.Right, rightFormattedMeasurement?.Measurement, rightFormattedMeasurement?.Formatted);
    }

    public DataLoggingMeasuredValueMapping(FormattedMeasurement? leftFormattedMeasurement, FormattedMeasurement? rightFormattedMeasurement)
      : this(string.Empty, leftFormattedMeasurement, rightFormattedMeasurement)
    {
    }

    public string Label { get; protected set; }

    public DataLoggingMeasurement LeftMeasurement { get; protected set; }

    public DataLoggingMeasurement RightMeasurement { get; protected set; }

    /// <summary>
    /// Only the raw-value constructors assign this; RefreshMeasurements reads it to format new
    /// values.
    /// </summary>
    private IMeasurementFormatter Formatter { get; set; }

    /// <summary>
    /// SideHelper decides through IsSideIncluded which measurements count as active for the chosen
    /// side.
    /// </summary>
    readonly SideHelper _CurrentSide = new SideHelper();

    public FittingSide CurrentSide
    {
      get { return this._CurrentSide.Side; }
      set
      {
        // The update runs only when the side differs. Setting the same side again raises nothing,
        // and IsActive keeps its false default until a side different from the helper's starting
        // side is set.
        if (this._CurrentSide.Side != value)
        {
          this._CurrentSide.Side = value;
          this.LeftMeasurement.IsActive = this._CurrentSide.IsSideIncluded(this.LeftMeasurement.Side);
          this.RightMeasurement.IsActive = this._CurrentSide.IsSideIncluded(this.RightMeasurement.Side);
          this.OnPropertyChanged(nameof(this.CurrentSide));
          this.OnPropertyChanged(nameof(this.CurrentSideMeasurement));
        }
      }
    }

    public DataLoggingMeasurement CurrentSideMeasurement
    {
      get
      {
        // For any side other than Right or Left the left measurement is returned; the right one is
        // used only if left is null, and the constructors always create both.
        switch (CurrentSide)
        {
          case FittingSide.Right:
            return this.RightMeasurement;
          case FittingSide.Left:
            return this.LeftMeasurement;
          default:
            return (this.LeftMeasurement ?? this.RightMeasurement);
        }
      }
    }

    /// <summary>
    /// Updates the existing measurement objects in place instead of replacing them, so bindings to
    /// LeftMeasurement and RightMeasurement stay attached. The mapping itself raises no
    /// notification.
    /// </summary>
    internal void RefreshMeasurements(double? leftMeasurement, double? rightMeasurement)
    {
      this.LeftMeasurement.Update(leftMeasurement, leftMeasurement != null ? this.Formatter?.FormatMeasurement(PRINOZO.Common.ComponentFramework.Data.Side.Left, leftMeasurement.Value) : null);
      this.RightMeasurement.Update(rightMeasurement, rightMeasurement != null ? this.Formatter?.FormatMeasurement(PRINOZO.Common.ComponentFramework.Data.Side.Right, rightMeasurement.Value) : null);
    }
  }
}
