/*
 * Manages the data log for one bound instrument side. BindToInstrument must run first, because
 * nearly every member dereferences the stored instrument. Support flags come from components on
 * the virtual hearing aid. The data-log service is fetched lazily from the marketed controller and
 * dropped when that controller changes. Base-class communication listening starts on bind and
 * stops once the initial read finishes and the log counts as read. Toggling the
 * data-logging-enabled position clears the undo stacks. Turning it on also clears, refreshes and
 * possibly recalculates the log. Every toggle raises DataLogEnableChanged.
 */
using System;
using ProFit.Framework.Utils;
using PRINOZO.Common.ComponentFramework.Data;
using ProFit.Framework.Communications;
using PRINOZO.VirtualFitting.Features.DataLog;
using PRINOZO.VirtualFitting.Features.Directionality;
using PRINOZO.Fitting.Services.DataLog;
using ProFit.Framework.Components;
using ProFit.OfficeSystem;
using ProFit.Framework.Communications.FittingInterfacesAndTypes;
using ProFit.Framework.Preferences;

namespace ProFit.Application.FittingLogicCore
{
  /// <summary>
  /// This class manages the data log for a particular instrument (side). 
  /// </summary>
  public class DataLogSideManager : MemoryReadSequenceBase
  {
    private IFittingInstrument _fittingInstrument;
    private PRINOZO.VirtualFitting.HearingAid.IVirtualHearingAid _virtualHearingAid;
    private IBasicDataLogService _dataLogService;
    private IDataLogFeature _dataLogFeature;
    public DataLogSideManager(ICommunicationsServiceProvider commServices) : base(commServices) { }

    public event EventHandler DataLogEnableChanged;

    public bool IsDataLogSupported
    {
      // False until an instrument is bound.
      get { return _virtualHearingAid?.IsComponentSupported<IDataLogFeature>() ?? false; }
    }

    public bool AreAcousticPercentagesSupported
    {
      get
      {
        // The short-circuit keeps GetComponent from running when the feature is unsupported or no
        // hearing aid is bound.
        return IsDataLogSupported && _virtualHearingAid.GetComponent<IDataLogFeature>().DisplayAcousticPercentagesToUser;
      }
    }
    public bool IsDirectionalDataLogSupported
    {
      get
      {
        return IsDataLogSupported && 
                AreAcousticPercentagesSupported && 
                _virtualHearingAid.IsComponentSupported<IDirectionalityFeature>();
      }
    }

    public void BindToInstrument(IFittingInstrument fittingInstrument)
    {
      _fittingInstrument = fittingInstrument;
      _virtualHearingAid = _fittingInstrument.VirtualHearingAid;
      // Dispose removes these handlers by fetching the feature again from the same hearing aid.
      fittingInstrument.MarketedHearingAidControllerChanged += OnMarketedHearingAidControllerChanged;
      var feature = _virtualHearingAid.GetComponent<IDataLogFeature>();
      if (feature != null)
      {
        feature.IsDataLoggingEnabled.PositionChanged += IsDataLoggingEnabled_PositionChanged;
      }
      // Listening continues until InitialReadCompleteChanged decides the log has been read.
      StartListeningForCommunicationEvents();
    }

    void OnMarketedHearingAidControllerChanged(object sender, EventArgs e)
    {
      // Forces DataLogService to fetch the service again from the new controller on its next
      // access.
      _dataLogService = null;
    }

    private bool DataLogHasBeenReadFromAid()
    {
      // Cloud logs count as already read. Live logs count as read when no feature reads are
      // pending or the state cannot be determined. Every other source counts as not read.
      if (_fittingInstrument.Source == FittingInstrumentSource.Cloud)
      {
        return true;
      }

      // Only live instruments are read. The log is stable when no feature command reads are pending.
      if (_fittingInstrument.Source != FittingInstrumentSource.Live)
      {
        return false;
      }

      var readState = GetFeatureCommandReadPendingState(_fittingInstrument.Side);
      if (readState != ReadPendingState.NoReadsPending && readState != ReadPendingState.CannotDetermine)
      {
        return false;
      }

      return true;
    }

    public IBasicDataLogService DataLogService
    {
      get
      {
        // While data logging is unsupported, this stays null and the fetch is retried on every
        // access.
        if (IsDataLogSupported && (_dataLogService == null))
        {
          _dataLogService = _fittingInstrument.MarketedHearingAidController.HearingAidController.GetComponent<IBasicDataLogService>();
        }
        return _dataLogService;
      }
    }

    public IDataLogFeature DataLogFeature
    {
      get
      {
        // Unlike the service, this cached feature is not dropped on a controller change.
        if (IsDataLogSupported && (_dataLogFeature == null))
        {
          _dataLogFeature = _virtualHearingAid.GetComponent<IDataLogFeature>();
        }
        return _dataLogFeature;
      }
    }

    public bool CanClearDataLog
    {
      get
      {
        // cloud does not support clearing datalog
        if (_fittingInstrument.Source == FittingInstrumentSource.Cloud)
        {
          return false;
        }
        // The `!= false` lets a missing feature or a null position allow clearing; only an
        // explicit disabled position blocks it.
        return 
            (DataLogService != null) &&
            DataLogService.CanClearDataLog &&
            (DataLogFeature?.IsDataLoggingEnabled?.Position != false);
      }
    }

    public event EventHandler DataLogCleared;
    public bool DataLogClearedThisSession { get; set; }

    public void ClearDataLog(bool enableDataLog = true)
    {
      // The flag is set and the event raised only when the clear attempt reports success.
      if (CanClearDataLog && _fittingInstrument.SideCommServices.GetInterface<IFittingInstrumentClearDataLogServices>().AttemptClearDataLog(enableDataLog))
      {
        DataLogClearedThisSession = true;
        DataLogCleared?.Invoke(this, EventArgs.Empty);
      }
    }
    public void RefreshDataLog()
    {
      _fittingInstrument.SideCommServices.GetInterface<IFittingInstrumentClearDataLogServices>().AttemptRefreshDataLog();
    }

    protected override void InitialReadCompleteChanged(Side side)
    {
      // Stops listening only for this manager's own side, once it is connected, in fitting and its
      // log counts as read.
      if (CommServices.GetSideInterface<ISideConnectionStatusServices>(side).IsInstrumentConnectedAndInFitting &&
          side == _fittingInstrument.Side &&
          DataLogHasBeenReadFromAid())
      {
        StopListeningForCommunicationEvents(_fittingInstrument.Side);
      }
    }

    protected override IFittingInstrument GetFittingInstrument(Side side)
    {
      // The base class gets no instrument for the other side.
      if (side != _fittingInstrument.Side)
      {
        return null;
      }
      return _fittingInstrument;
    }

    private void IsDataLoggingEnabled_PositionChanged(object sender, PRINOZO.VirtualFitting.Features.Framework.Adjustments.PositionChangedEventArgs<bool> e)
    {
      if (IsDataLogSupported)
      {
        // Off to on: clear the log with logging enabled, refresh it, recalculate statistics if the
        // end date is invalid, then drop undo history. On to off: only drop undo history.
        if (!e.OldPosition && e.NewPosition)
        {
          ClearDataLog(true);
          RefreshDataLog();
          if (!DataLogService.EndDateIsValid)
          {
            // recalculate dates
            DataLogService.RecalculateStatistics();
          }
          GlobalFittingData.Instance.UndoMgr.ClearStacks();
        }
        else if (e.OldPosition && !e.NewPosition)
        {
          GlobalFittingData.Instance.UndoMgr.ClearStacks();
        }
      }
      // Raised on every position change, even when data logging is unsupported.
      DataLogEnableChanged?.Invoke(this, new EventArgs());
    }

    public override void Dispose()
    {
      // Skips unbinding when BindToInstrument never ran.
      if (_fittingInstrument != null)
      {
        _fittingInstrument.MarketedHearingAidControllerChanged -= OnMarketedHearingAidControllerChanged;
        var feature = _virtualHearingAid.GetComponent<IDataLogFeature>();
        if (feature != null)
        {
          feature.IsDataLoggingEnabled.PositionChanged -= IsDataLoggingEnabled_PositionChanged;
        }
        _dataLogService = null;
      }

      base.Dispose();
    }
  }

}
