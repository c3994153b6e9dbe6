/*
 * Selectable entry for one logged listening environment that pairs its environment type with an
 * indexed percent mapping. Gain adaptation support is decided once at construction from the type.
 * The current side is passed straight through to the percent mapping, so the feature stores no
 * side of its own. The select command sets the base IsSelected flag and can always run.
 */
namespace ProFit.Application.FittingViews.DataLogging
{
  using System.Windows.Input;
  using ProFit.Framework.Components;
  using Zenrovio.Shared.Framework.MVVM;
  using PRINOZO.Fitting.Services.DataLog;

  public class DataLoggingFeature : PropertyInfo, ISideSwitchingSupport
  {
    public DataLoggingFeature(DataLoggingEnvironmentType environmentType, string name, IndexedDataLoggingMeasuredValueMapping percent)
      : base(name, null, true, true, false)
    {
      this.EnvironmentType = environmentType;
      // EnvironmentType has to be assigned before this call, because the check reads it.
      this.SupportsGainAdaptation = this.CheckIfSupportsGainAdaptation();
      this.Percent = percent;
    }

    public DataLoggingEnvironmentType EnvironmentType { get; private set; }

    private bool _supportsGainAdaptation;

    public bool SupportsGainAdaptation
    {
      get { return this._supportsGainAdaptation; }
      private set
      {
        if (this._supportsGainAdaptation != value)
        {
          this._supportsGainAdaptation = value;
          this.OnPropertyChanged(nameof(DataLoggingFeature.SupportsGainAdaptation));
        }
      }
    }

    /// <summary>
    /// A missing measurement reads as 0 through DataLoggingMeasurement.Value, so it also counts as
    /// zero percent. Any side other than Left uses the right-side value.
    /// </summary>
    public bool IsZeroPercent(FittingSide side)
    {
      return (side == FittingSide.Left ? this.Percent.LeftMeasurement.Value : this.Percent.RightMeasurement.Value) == 0;
    }

    private bool CheckIfSupportsGainAdaptation()
    {
      // Soft, Loud and WindyDay are the only types without gain adaptation, and any other value of
      // the enum falls to the default arm and supports it.
      return this.EnvironmentType switch
      {
        DataLoggingEnvironmentType.Soft or
        DataLoggingEnvironmentType.Loud or
        DataLoggingEnvironmentType.WindyDay
        => false,
        _ => true,
      };
    }

    public IndexedDataLoggingMeasuredValueMapping Percent { get; private set; }

    public FittingSide CurrentSide
    {
      get
      {
        return this.Percent.CurrentSide;
      }

      set
      {
        this.Percent.CurrentSide = value;
      }
    }

    private DelegateCommand _selectCommand;

    public ICommand SelectCommand
    {
      // The command is created on first access and then reused for every later read.
      get { return this._selectCommand ?? (this._selectCommand = new DelegateCommand(this.ExecuteSelect, this.CanExecuteSelect)); }
    }

    public bool CanExecuteSelect(object o)
    {
      return true;
    }

    public void ExecuteSelect(object o)
    {
      this.IsSelected = true;
    }
  }
}
