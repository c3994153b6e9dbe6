namespace ProFit.Application.FittingViews.DataLogging
{
  using System.Linq;
  using ProFit.Framework.Components;
  using Zenrovio.Shared.Framework.MVVM;

  /// <summary>
  /// View model for the special listening-mode panel, pairing per-side activation counts with
  /// per-side average activation hours.
  /// </summary>
  public class DataLoggingEdgeModeViewModel : BaseNotifyPropertyChanged, ISideSwitchingSupport
  {
    public DataLoggingEdgeModeViewModel(
      DataLoggingMeasuredValueMapping activations, DataLoggingMeasuredValueMapping hours,
      bool includesAutomaticActivations, bool automaticAdaptiveTuningEnabled)
    {
      this.Activations = activations;
      this.Hours = hours;
      this.IncludesAutomaticActivations = includesAutomaticActivations;
      this.IsAlwaysOnAdaptiveTuningEnabled = automaticAdaptiveTuningEnabled;
    }

    /// <summary>
    /// True only when both mappings exist and each has a value on at least one side; one side alone
    /// is enough.
    /// </summary>
    public bool IsAvailable
    {
      get
      {
        if (this.Activations is null || this.Hours is null)
        {
          return false;
        }

        bool activationsAvailable = this.Activations.RightMeasurement.IsAvailable ||
                                    this.Activations.LeftMeasurement.IsAvailable;
        bool hoursAvailable = this.Hours.RightMeasurement.IsAvailable ||
                              this.Hours.LeftMeasurement.IsAvailable;

        return activationsAvailable && hoursAvailable;
      }
    }

    private DataLoggingMeasuredValueMapping _activations;

    public DataLoggingMeasuredValueMapping Activations
    {
      get { return this._activations; }
      set
      {
        // IsAvailable is computed from this mapping, so bindings are told to re-read it whenever
        // the mapping is replaced.
        if (this.SetProperty(ref this._activations, value))
        {
          this.OnPropertyChanged(nameof(DataLoggingEdgeModeViewModel.IsAvailable));
        }
      }
    }

    private bool _isAlwaysOnAdaptiveTuningEnabled;

    public bool IsAlwaysOnAdaptiveTuningEnabled
    {
      get { return this._isAlwaysOnAdaptiveTuningEnabled; }
      set { this.SetProperty(ref this._isAlwaysOnAdaptiveTuningEnabled, value); }
    }

    private bool _includesAutomaticActivations;

    public bool IncludesAutomaticActivations
    {
      get { return this._includesAutomaticActivations; }
      set { this.SetProperty(ref this._includesAutomaticActivations, value); }
    }

    private DataLoggingMeasuredValueMapping _hours;

    public DataLoggingMeasuredValueMapping Hours
    {
      get { return this._hours; }
      set
      {
        if (this.SetProperty(ref this._hours, value))
        {
          this.OnPropertyChanged(nameof(DataLoggingEdgeModeViewModel.IsAvailable));
        }
      }
    }

    /// <summary>
    /// Expects both mappings to be set; reading it while either is null throws. A side counts as
    /// missing only when it has neither activations nor hours.
    /// </summary>
    public bool IsMonaural
    {
      get
      {
        if (this.Activations.RightMeasurement.IsAvailable == false &&
            this.Hours.RightMeasurement.IsAvailable == false)
        {
          return true;
        }

        if (this.Activations.LeftMeasurement.IsAvailable == false &&
            this.Hours.LeftMeasurement.IsAvailable == false)
        {
          return true;
        }

        return false;
      }
    }

    /// <summary>
    /// With one side missing there is nothing to compare, so the pair counts as equal. Unavailable
    /// values read as 0, so both sides unavailable also compares equal.
    /// </summary>
    public bool AllSidesAreEqual
    {
      get
      {
        if (this.IsMonaural)
        {
          return true;
        }

        if (this.Activations.LeftMeasurement.Value == this.Activations.RightMeasurement.Value &&
            this.Hours.LeftMeasurement.Value == this.Hours.RightMeasurement.Value)
        {
          return true;
        }

        return false;
      }
    }

    private FittingSide _currentSide;

    public FittingSide CurrentSide
    {
      get { return this._currentSide; }
      // Sets the side on each mapping that exists and raises no change notification of its own; a
      // null mapping is skipped and keeps its old side.
      set
      {
        this._currentSide = value;
        if (this.Activations != null)
        {
          this.Activations.CurrentSide = this._currentSide;
        }

        if (this.Hours != null)
        {
          this.Hours.CurrentSide = this._currentSide;
        }
      }
    }

    /// <summary>
    /// Helper method to return a valid data log service if it is supported by the instrument.
    /// </summary>
    /// <param name="fittingInstrument">The FittingInstument.</param>
    /// <param name="dataLogService">The DataLogService.</param>
    /// <returns>True if the IBasicDataLogService should be returned.</returns>
    private static bool TryGetDataLogService(ProFit.Application.FittingLogicCore.IFittingInstrument fittingInstrument, out PRINOZO.Fitting.Services.DataLog.IBasicDataLogService dataLogService)
    {
      // assume the default
      dataLogService = default;

      // check if we have a valid instrument
      if (fittingInstrument is null || fittingInstrument.DataLogSideManager is null || fittingInstrument.DataLogSideManager.IsDataLogSupported == false)
      {
        // unsupported instrument, return false
        return false;
      }

      // Reached only when the instrument reports data logging as supported; the service itself may
      // still be null.
      dataLogService = fittingInstrument.DataLogSideManager.DataLogService;
      return dataLogService != null;
    }

    /// <summary>
    /// Create a single formatted measurement.
    /// </summary>
    /// <param name="fittingInstrument">The FittingInstument.</param>
    /// <param name="showUnits">Treu if units (eg h) should be shown.</param>
    /// <returns>The formatted measurement.</returns>
    public static FormattedMeasurement? CreateSingleSideEdgeModeActivations(ProFit.Application.FittingLogicCore.IFittingInstrument fittingInstrument, bool showUnits = false)
    {
      // check if we have a valid instrument
      if (TryGetDataLogService(fittingInstrument, out PRINOZO.Fitting.Services.DataLog.IBasicDataLogService dataLogService) == false)
      {
        // return null on error
        return null;
      }

      // check if we have a empty EdgeMode instance (no data yet)
      if (dataLogService.EdgeModeActivationDataLogSubService is null)
      {
        // return null on error
        return null;
      }

      // get the formatted measurment
      int activationCount = dataLogService.EdgeModeActivationDataLogSubService.ManualActivationCount + dataLogService.EdgeModeActivationDataLogSubService.AutomaticActivationCount;
      // Manual and automatic activations are summed into one whole-number count, shown with 0
      // decimals and singular or plural wording.
      string formattedString = DataLogHelper.GetFormattedDataLogString(dataLogService, activationCount, 0, showUnits, UITranslator.GetString(UITranslatorStringKeys.StrMSPrgDatlogEdgeActivations), UITranslator.GetString(UITranslatorStringKeys.StrMSPrgDatlogEdgeActvPlrl));
      return new FormattedMeasurement(activationCount, formattedString);
    }

    /// <summary>
    /// Same checks as the activations factory; returns null when the instrument has no data log
    /// service or no listening-mode data yet.
    /// </summary>
    public static FormattedMeasurement? CreateSingleSideEdgeModeHours(ProFit.Application.FittingLogicCore.IFittingInstrument fittingInstrument, bool showUnits = false)
    {
      // check if we have a valid instrument
      if (TryGetDataLogService(fittingInstrument, out PRINOZO.Fitting.Services.DataLog.IBasicDataLogService dataLogService) == false)
      {
        // return null on error
        return null;
      }

      // check if we have a empty EdgeMode instance (no data yet)
      if (dataLogService.EdgeModeActivationDataLogSubService is null)
      {
        // return null on error
        return null;
      }

      // get the formatted measurment
      double timeCount = dataLogService.EdgeModeActivationDataLogSubService.AverageActivationTime.TotalHours;
      // Average activation time is shown in hours with one decimal, e.g. 90 minutes gives 1.5.
      string formattedString = DataLogHelper.GetFormattedDataLogString(dataLogService, timeCount, 1, showUnits, UITranslator.GetString(UITranslatorStringKeys.StrMSPrgDatlogEdgeAverageTime), UITranslator.GetString(UITranslatorStringKeys.StrMSPrgDatlogEdgeAvrgTimePlrl));
      return new FormattedMeasurement(timeCount, formattedString);
    }

    /// <summary>
    /// Determines if an edge mode activation is automatic, cumulative over both sides.
    /// </summary>
    /// <param name="fittingInstruments">The fitting instruments.</param>
    /// <returns>bool</returns>
    public static bool DoesEitherSideHaveAutomaticActivations(IReadOnlyPair<ProFit.Application.FittingLogicCore.IFittingInstrument> fittingInstruments)
    {
      // True if at least one side has a data log service and more than zero automatic activations;
      // a side without listening-mode data counts as having none.
      return fittingInstruments.Any(fi =>
        TryGetDataLogService(fi, out PRINOZO.Fitting.Services.DataLog.IBasicDataLogService dataLogService) &&
        dataLogService.EdgeModeActivationDataLogSubService?.AutomaticActivationCount > 0);
    }
  }
}
