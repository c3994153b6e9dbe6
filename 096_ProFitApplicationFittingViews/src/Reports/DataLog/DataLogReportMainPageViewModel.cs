/*
 * Builds the single-side data-log report page for one fitted instrument. BuildReport first obtains
 * the data log through the base class, then fills device information, battery, wear and streaming
 * times, and volume and tinnitus data. It then fills three grid tables (per-memory usage, time per
 * sound class, average input levels) and an edge-mode view model. Each table is an
 * ObservableCollection of GridVector rows: the first row holds header cells, and each later row
 * starts with a header cell naming its memory or category. The table helpers read _dataLog and
 * _fittingInstrument without checking _dataLog, so they depend on BuildReport having stored a data
 * log first. Percentages read from the log are corrected whenever their sum is neither 0 nor 100.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel.Composition;
using System.Globalization;
using PRINOZO.Common.ComponentFramework.Data;
using PRINOZO.Fitting.Services.DataLog;
using PRINOZO.Fitting.Services.DataLog.GlobalData;
using PRINOZO.VirtualFitting.Features.Directionality;
using PRINOZO.VirtualFitting.Features.Environments;
using PRINOZO.VirtualFitting.Features.Framework;
using PRINOZO.VirtualFitting.Features.Meco;
using ProFit.Application.FittingViews.CommonViewModels;
using ProFit.Application.FittingViews.DataLogging;
using ProFit.Application.FittingViews.Reports.FittingReport;
using ProFit.Application.FittingViews.Reports.FittingReport.Data;
using ProFit.Framework.Components;
using ProFit.Framework.Utils;

namespace ProFit.Application.FittingViews.Reports.DataLog;

/// <summary>
/// NonShared creation policy makes MEF build a fresh instance for every import, so each side and
/// each report gets its own tables.
/// </summary>
[Export]
[PartCreationPolicy(CreationPolicy.NonShared)]
public class DataLogReportMainPageViewModel: DataLogReportViewModelBase, IDataLogMainPageViewModel
{
    #region Constructors

    /// <summary>
    /// Hands the context and device side straight to the base class; this constructor adds nothing
    /// of its own.
    /// </summary>
    public DataLogReportMainPageViewModel(IFittingViewModelContext context, Side side) : base(context, side)
    {
    }

    /// <summary>
    /// MEF calls this constructor, which converts the FittingSide to the Side type with
    /// NGConvertUtils.ToPrinozo and then chains to the constructor above.
    /// </summary>
    [ImportingConstructor]
    public DataLogReportMainPageViewModel(IFittingViewModelContext context, FittingSide side) : this(context, NGConvertUtils.ToPrinozo(side))
    {
    }
    #endregion

    #region IDataLogMainPageViewModel Implementation

    /// <summary>
    /// Converted from _side on every read; BuildReport and CreateEdgeModeViewModel compare this
    /// value against FittingSide.Left and FittingSide.Right.
    /// </summary>
    public FittingSide Side => SideConversions.ToFittingSide(_side);

    /// <summary>
    /// Replaced as a whole by BuildReport; SetProperty notifies bindings of the new instance.
    /// </summary>
    public DataLogReportDeviceInformationViewModel DeviceInformation
    {
        get
        {
            return _deviceInfo;
        }
        set
        {
            SetProperty(ref _deviceInfo, value);
        }
    }
    /// <summary>
    /// These auto-properties raise no change notification of their own, so bindings see the values
    /// they hold once BuildReport has finished.
    /// </summary>
    public bool IsBatteryLifeApplicable { get; private set; }

    public bool ShowTimeSpentAndGainAdaptation { get; private set; }

    /// <summary>
    /// Null whenever the battery-life formatter returns null, because of the null-conditional
    /// access in BuildReport; Last4Batteries follows the same rule using the recent-battery times.
    /// </summary>
    public string FullDataLog { get; private set; }

    public string Last4Batteries { get; private set; }

    /// <summary>
    /// CreateSingleSideAverageDailyUsage never returns null, while TimeStreaming is null whenever
    /// streaming data is unavailable.
    /// </summary>
    public string TimeWorn { get; private set; }

    public string TimeStreaming { get; private set; }

    /// <summary>
    /// Holds the UserVolumeData built by CreateVolumeControlData, or null when no data-log memory
    /// was found.
    /// </summary>
    public IProgressBarViewModel UserVolume { get; private set; }

    /// <summary>
    /// Holds the UserStimulusData built by CreateStimulusData, or null when tinnitus is unsupported
    /// or no data-log memory exists.
    /// </summary>
    public IProgressBarViewModel TinnitusLevel { get; private set; }

    public ObservableCollection<GridVector> PerMemoryUsage
    {
        get
        {
            return _perMemoryUsage;
        }
        set
        {
            SetProperty(ref _perMemoryUsage, value);
        }
    }

    /// <summary>
    /// Left unassigned by BuildReport when ShowTimeSpentAndGainAdaptation is false, so it keeps
    /// whatever collection it already had.
    /// </summary>
    public ObservableCollection<GridVector> TimeSpentPerSoundClass
    {
        get
        {
            return _timeSpentPerSoundClass;
        }
        set
        {
            SetProperty(ref _timeSpentPerSoundClass, value);
        }
    }

    /// <summary>
    /// The type pattern fails on null, so this is false both when no stimulus data was built and
    /// when tinnitus-level logging is disabled.
    /// </summary>
    public bool TinnitusMeasurementExists
    {
        get
        {
            return (TinnitusLevel is UserStimulusData data) && data.IsTinnitusLevelControlDataLogEnabled;
        }
    }

    public ObservableCollection<GridVector> AverageInputLevels
    {
        get
        {
            return _averageInputLevels;
        }
        set
        {
            SetProperty(ref _averageInputLevels, value);
        }
    }

    /// <summary>
    /// Casts UserVolume to UserVolumeData and reads it directly, so callers need UserVolume to hold
    /// that type.
    /// </summary>
    public DataLogVolumeControlType CurrentVolumeControlType => (UserVolume as UserVolumeData).CurrentVolumeControlType;

    public DataLoggingEdgeModeViewModel EdgeModeControl
    {
        get
        {
            return _edgeModeControl;
        }
        set
        {
            SetProperty(ref _edgeModeControl, value);
        }
    }

    #endregion

    protected override void BuildReport()
    {
        // Without a data log the method returns before touching any property. That early return is
        // what lets the helpers below dereference _dataLog unchecked.
        if (!TryGetDataLog(_fittingInstrument, out _dataLog))
        {
            return;
        }
        var instrument = _fittingInstrument.VirtualHearingAid;
        var instrumentInfo = InstrumentInfoViewModel.GetInstrumentInfo(_fittingInstrument, Side, true);
        LabelAndValue fittingFormula;
        FittingReportViewModel.TryGetFittingFormula(instrument, out fittingFormula);
        // Only the Fusion20_ITE_2_0 shell code gets the talk-through matrix label; every other
        // shell code gets the "none" label.
        string matrix = instrument.HearingAidConfiguration.ShellCode == PRINOZO.TeldeLia.Definition.ProductStructures.ShellCode.Fusion20_ITE_2_0 ? UITranslator.GetString(ProFitStringEnums.ProFitStringKeys.DataLogMatrixOptionTalkThrough) : UITranslator.GetString(ProFitStringEnums.ProFitStringKeys.DataLogMatrixOptionNone);
        // GetDataLoggingDateString reads _dataLog, so this initializer has to run after
        // TryGetDataLog has stored the log.
        DeviceInformation = new DataLogReportDeviceInformationViewModel()
        {
            Side = Side,
            SideName = FittingReportUtils.GetSideName(NGConvertUtils.ToPrinozo(Side)),
            Model = instrumentInfo.DisplayName,
            SerialNumber = instrumentInfo.SerialNumber,
            InstrumentImage = instrumentInfo.InstrumentImage,
            Firmware = instrumentInfo.FirmwareVersion,
            FittingFormula = fittingFormula.Value,
            Matrix = instrument.HearingAidConfiguration.MatrixPowerLevel,
            MatrixLabel = matrix,
            DataLogDates = GetDataLoggingDateString()
        };

        // The null-conditional passes a null controller when no marketed controller is present;
        // how that null is handled is up to IsBatteryLifeSupported.
        IsBatteryLifeApplicable = DataLoggingViewModel.IsBatteryLifeSupported(_fittingInstrument.MarketedHearingAidController?.HearingAidController);
        ShowTimeSpentAndGainAdaptation = DataLoggingViewModel.IsAverageTimeInSoundClassSupported(_fittingInstrument);
        // The complete-history and recent-battery values go through the same formatter and hours
        // label; they differ only in the time span read from the log.
        FullDataLog = DataLoggingViewModel.GetFormattedMeasurementForBatteryLife(_dataLog, _dataLog.TimePerBatteryComplete, true, ProFitStringEnums.ProFitStringKeys.DataLogHoursLabel)?.Formatted;
        Last4Batteries = DataLoggingViewModel.GetFormattedMeasurementForBatteryLife(_dataLog, _dataLog.TimePerBatteryRecent, true, ProFitStringEnums.ProFitStringKeys.DataLogHoursLabel)?.Formatted;
        TimeWorn = CreateSingleSideAverageDailyUsage()?.Formatted;
        TimeStreaming = CreateSingleSideAverageDailyStreamingUsage()?.Formatted;
        UserVolume = CreateVolumeControlData();
        TinnitusLevel = CreateStimulusData();

        // The collection must be assigned before the helper runs, because the helper adds its rows
        // to PerMemoryUsage rather than returning them.
        PerMemoryUsage = new ObservableCollection<GridVector>();
        CreatePerMemoryUsageVectors();

        // Both the collection and its rows are created only when average time in sound class is
        // supported.
        if (ShowTimeSpentAndGainAdaptation)
        {
            TimeSpentPerSoundClass = new ObservableCollection<GridVector>();
            CreateTimeSpentInSoundClassVectors();
        }

        AverageInputLevels = new ObservableCollection<GridVector>();
        CreateAverageInputLevelVectors();

        EdgeModeControl = CreateEdgeModeViewModel();
    }

    /// <summary>
    /// Passed as the callback to GetDirectionalitySettings; it returns true for every side, so that
    /// check never rejects a memory.
    /// </summary>
    protected bool GetWasEnoughDataMeasuredInCurrentMemoryType(Side side)
    {
        return true;
    }

    /// <summary>
    /// Builds the date-range text. It returns null when there is no log and the
    /// cleared-this-session text when the log was cleared. Otherwise it returns "&lt;start&gt; -
    /// &lt;end&gt;", where the end is the "today" label while EndDate is still default.
    /// </summary>
    private string GetDataLoggingDateString()
    {
        if(_dataLog == null)
        {
            return null;
        }

        if(_fittingInstrument.DataLogSideManager.DataLogClearedThisSession)
        {
            return UITranslator.GetString(ProFitStringEnums.ProFitStringKeys.DataLogClearedThisSession);
        }

        // The short date string uses the current culture; the invariant culture in the Format call
        // below only affects the fixed " - " join.
        string firstDate = _dataLog.StartDate.ToLocalTime().DateTime.ToShortDateString();
        // A default EndDate is treated as a log that is still running, so "today" is shown instead
        // of a date.
        string lastDate = (_dataLog.EndDate == default ? UITranslator.GetString(ProFitStringEnums.ProFitStringKeys.DataLogTodayLabel) : _dataLog.EndDate.ToLocalTime().DateTime.ToShortDateString());
        return string.Format(CultureInfo.InvariantCulture, "{0} - {1}", firstDate, lastDate);
    }

    private FormattedMeasurement CreateSingleSideAverageDailyUsage()
    {
        // The raw total hours become the numeric measurement, and the same hours are passed to the
        // helper to produce the display text.
        return new FormattedMeasurement(_dataLog.AverageDailyUsage.TotalHours,
                                        DataLogging.DataLogHelper.GetFormattedDataLogString(in _dataLog, _dataLog.AverageDailyUsage.TotalHours));
    }

    /// <summary>
    /// Returns null in three cases: no log, a log that does not implement IStreamingDataLogService,
    /// or an instrument without streaming support. Any of these leaves TimeStreaming null.
    /// </summary>
    private FormattedMeasurement CreateSingleSideAverageDailyStreamingUsage()
    {
        if (_dataLog == null)
        {
            return null;
        }

        if (!(_dataLog is IStreamingDataLogService streamingService))
        {
            return null;
        }

        if (!DataLoggingViewModel.IsAverageTimeStreamingSupported(_fittingInstrument.VirtualHearingAid))
        {
            return null;
        }

        return DataLoggingViewModel.GetFormattedMeasurementForAverageDailyStreamingUsage(_dataLog,
                                                                                         streamingService.AverageDailyStreamingUsage,
                                                                                         true);
    }

    private DataLoggingEdgeModeViewModel CreateEdgeModeViewModel()
    {
        // Automatic activations are checked across every instrument in the fitting data manager,
        // not just this side.
        bool areAutomaticActivationsEnabled = DataLoggingEdgeModeViewModel.DoesEitherSideHaveAutomaticActivations(_fittingInstrument.FittingDataManager.Instruments);

        // Becomes false when the adaptive tuning feature is missing, when AlwaysOnAdaptiveTuning
        // is null, or when its Position has no value.
        bool wasScaleApplied = _fittingInstrument.VirtualHearingAid
                                                 .GetComponent<IAdaptiveTuningFeature>()?
                                                 .AlwaysOnAdaptiveTuning?
                                                 .Position ?? false;

        // Each mapping takes the left value first and the right value second. This side's data
        // fills its own slot and the other slot stays null.
        if (this.Side == FittingSide.Left)
        {
            DataLoggingMeasuredValueMapping leftActivations = new DataLoggingMeasuredValueMapping(
                DataLoggingEdgeModeViewModel.CreateSingleSideEdgeModeActivations(_fittingInstrument,
                                                                                 true),
                null);
            DataLoggingMeasuredValueMapping leftHours = new DataLoggingMeasuredValueMapping(
                DataLoggingEdgeModeViewModel.CreateSingleSideEdgeModeHours(_fittingInstrument,
                                                                           true),
                null);

            return new DataLoggingEdgeModeViewModel(leftActivations,
                                                    leftHours,
                                                    areAutomaticActivationsEnabled,
                                                    wasScaleApplied)
            {
                CurrentSide = this.Side
            };
        }
        else if (this.Side == FittingSide.Right)
        {
            DataLoggingMeasuredValueMapping rightActivations = new DataLoggingMeasuredValueMapping(
                null,
                DataLoggingEdgeModeViewModel.CreateSingleSideEdgeModeActivations(_fittingInstrument,
                                                                                 true));
            DataLoggingMeasuredValueMapping rightHours = new DataLoggingMeasuredValueMapping(
                null,
                DataLoggingEdgeModeViewModel.CreateSingleSideEdgeModeHours(_fittingInstrument,
                                                                           true));

            return new DataLoggingEdgeModeViewModel(rightActivations,
                                                    rightHours,
                                                    areAutomaticActivationsEnabled,
                                                    wasScaleApplied)
            {
                CurrentSide = this.Side
            };
        }

        // Reached only for a side that is neither left nor right, in which case EdgeModeControl
        // becomes null.
        return null;
    }

    private UserStimulusData CreateStimulusData()
    {
        // Stimulus data is built only when tinnitus is supported and a data-log memory exists;
        // Refresh is then fed that same memory.
        if (_fittingInstrument.TinnitusManager.IsTinnitusSupported)
        {
            IDataLogServicePreset dataLogMemory = GetDataLogMemory(_fittingInstrument);

            if (dataLogMemory != null)
            {
                UserStimulusData stimulusViewModel = new UserStimulusData(_fittingInstrument);
                stimulusViewModel.Refresh(dataLogMemory);
                return stimulusViewModel;
            }
        }
        return null;
    }

    private UserVolumeData CreateVolumeControlData()
    {
        // The null index serves as the lookup key; the memory found only decides whether the view
        // model is created, and Refresh receives the index rather than the memory.
        int? memoryIndex = null;
        var dataLogMemory = GetDataLogMemory(_fittingInstrument, memoryIndex);

        if (dataLogMemory != null)
        {
            var userVolumeViewModel = new UserVolumeData(_fittingInstrument);
            userVolumeViewModel.Refresh(memoryIndex);
            return userVolumeViewModel;
        }

        return null;
    }

    /// <summary>
    /// Produces one header row plus one row per base memory that has a data-log memory. Each row
    /// holds the name, the average-input-level hours and the usage percent. When directional
    /// logging is supported, it also holds the omni percent, directional percent and directionality
    /// mode.
    /// </summary>
    private void CreatePerMemoryUsageVectors()
    {
        bool isDirectionalDataLogSupported = _fittingInstrument.DataLogSideManager.IsDirectionalDataLogSupported;

        // headers
        var vectorHeaders = new GridVectorItem { Value = UITranslator.GetString(ProFitStringEnums.ProFitStringKeys.DataLogHeaderMode), IsHeader = true };
        var vectorPercentHeaders = new GridVectorItem { Value = UITranslator.GetString(ProFitStringEnums.ProFitStringKeys.DataLogHeaderPercent), IsHeader = true };
        var vectorPercentOmniHeaders = new GridVectorItem { Value = UITranslator.GetString(ProFitStringEnums.ProFitStringKeys.MarketingTermOmniPercentUsage), IsHeader = true };
        var vectorPercentDirHeaders = new GridVectorItem { Value = UITranslator.GetString(ProFitStringEnums.ProFitStringKeys.MarketingTermDirectionalPercentUsage), IsHeader = true };
        var vectorHintHeaders = new GridVectorItem { Value = UITranslator.GetString(ProFitStringEnums.ProFitStringKeys.MarketingTermDirectionalHeader), IsHeader = true };
        var vectorDirHeaders = new GridVectorItem { Value = UITranslator.GetString(ProFitStringEnums.ProFitStringKeys.MarketingTermDirectionalMode), IsHeader = true };
        // Column order here must match the cell order appended to each memory row below.
        var vector = new GridVector { Values = new List<GridVectorItem> { vectorHeaders, vectorPercentHeaders, vectorPercentOmniHeaders } };
        if (isDirectionalDataLogSupported)
        {
            vector.Values.Add(vectorPercentDirHeaders);
            vector.Values.Add(vectorHintHeaders);
            vector.Values.Add(vectorDirHeaders);
        }

        PerMemoryUsage.Add(vector);

        // cache environment percentages, since we must adjust percentages that round to zero to ensure none lose their percent
        // shown. They could go to zero by usage, but not due to our changing of decimal percentages to display percentages.
        var basePresetIndices = PresetUtils.GetBaseMemoryIndicesForInstrument(_fittingInstrument.VirtualHearingAid);
        // Percentages are collected for every base preset before any row is built, so the rounding
        // correction can see the whole set. For example, three memories at 33% each sum to 99,
        // which triggers the correction, while sums of 100 or 0 skip it.
        var presetPercentages = new Dictionary<int, FormattedMeasurement>();
        int sumOfPercentages = 0;
        foreach (int basePreset in basePresetIndices)
        {
            int percentageOfTimeInPreset = _dataLog.GetPercentageOfTimeInPreset(basePreset);
            sumOfPercentages += percentageOfTimeInPreset;
            presetPercentages.Add(basePreset, new FormattedMeasurement(percentageOfTimeInPreset));
        }
        // A sum of 0 is left alone because it means no usage was recorded; every row then shows
        // the not-enough-data text in its percent column.
        if (sumOfPercentages != 100 && sumOfPercentages != 0)
        {
            // this offers the increase or decrease needed to result in perfect 100% truncated display values
            DataLoggingViewModel.CorrectPercentageRounding(presetPercentages, sumOfPercentages);
        }

        foreach (int basePreset in basePresetIndices)
        {
            // Presets without a data-log memory get no row at all, yet their percentages were
            // still part of the sum and the correction.
            var memory = GetDataLogMemory(_fittingInstrument, basePreset);
            if (memory != null)
            {
                bool wasEnoughDataMeasuredInThisMemoryType = GetWasEnoughDataMeasuredInMemory(basePreset);

                var currentVector = new GridVector();
                currentVector.Values.Add(new GridVectorItem { Value = GetEnvironmentIndexAndNameString(basePreset), IsHeader = true });
                // FormatMeasurement substitutes the not-enough-data text when the memory lacks
                // enough data, so this cell never shows a misleading hour count.
                currentVector.Values.Add(new GridVectorItem { Value = FormatMeasurement(memory.AverageInputLevel, basePreset) });

                // The environments feature is indexed by basePreset with no null check, so this
                // row needs the feature and a preset at that index.
                IEnvironmentsFeature environmentFeature = _fittingInstrument.VirtualHearingAid.GetComponent<IEnvironmentsFeature>();
                GridVectorItem environmentPercent = new GridVectorItem();
                if (sumOfPercentages != 0)
                {
                    if (environmentFeature.FeaturePresets[basePreset].Environment.Position.IsTransmitterEnvironment
                        && presetPercentages[basePreset].Measurement == 0
                        && _dataLog.PresetUsagePercentages[basePreset] > 0)
                    {
                        // we hide zero percentage T-Mic, even if time was spent in, because it doesn't display on T-Mic mode, so any
                        // percentage looks weird. we also want to hide it if it rounded to zero, so it doesn't look weird and create
                        // an asymmetry.
                        environmentPercent.Value = string.Format(CultureInfo.CurrentCulture, "{0}%", UITranslator.GetString(ProFitStringEnums.ProFitStringKeys.DataLoggingMemoryNotUsed));
                    }
                    else
                    {
                        // Truncation drops any fraction left by the correction, and the percent
                        // sign is appended using the current culture.
                        environmentPercent.Value = string.Format(CultureInfo.CurrentCulture, "{0}%", Math.Truncate(presetPercentages[basePreset].Measurement));
                    }
                }
                else
                {
                    environmentPercent.Value = UITranslator.GetString(ProFitStringEnums.ProFitStringKeys.DataLoggingNotEnoughDataForThisMemory);
                }
                currentVector.Values.Add(environmentPercent);

                if (isDirectionalDataLogSupported)
                {
                    // including D-Mic percentages requires a little calculation since they're all stored in seconds
                    if (wasEnoughDataMeasuredInThisMemoryType)
                    {
                        // The device side and the always-true callback are passed along with the
                        // preset so the settings come from this side's data.
                        DirectionalitySettings directionalitySettings = DataLoggingViewModel.GetDirectionalitySettings(
                            _fittingInstrument,
                            this._side,
                            basePreset,
                            GetWasEnoughDataMeasuredInCurrentMemoryType);

                        currentVector.Values.Add(new GridVectorItem { Value = directionalitySettings.FormattedOmniPercent });
                        currentVector.Values.Add(new GridVectorItem { Value = directionalitySettings.FormattedDirectionalPercent });
                    }
                    else
                    {
                        // Two placeholder cells keep the row the same width as the six-column
                        // header.
                        currentVector.Values.Add(new GridVectorItem { Value = UITranslator.GetString(ProFitStringEnums.ProFitStringKeys.DataLoggingNotEnoughDataForThisMemory) });
                        currentVector.Values.Add(new GridVectorItem { Value = UITranslator.GetString(ProFitStringEnums.ProFitStringKeys.DataLoggingNotEnoughDataForThisMemory) });
                    }
                    // The mode cell is added even when it stays empty, so every directional row
                    // has the same number of cells.
                    var currentVectorItem = new GridVectorItem();
                    var directionalFeaturePreset = _fittingInstrument.VirtualHearingAid?.GetComponent<IDirectionalityFeature>()?.FeaturePresets[basePreset];


                    if (isDirectionalDataLogSupported && directionalFeaturePreset?.DirectionalityMode != null)
                    {
                        // Shows the directionality mode position as its ToString text.
                        currentVectorItem.Value = directionalFeaturePreset?.DirectionalityMode?.Position.ToString();
                    }
                    currentVector.Values.Add(currentVectorItem);
                }

                PerMemoryUsage.Add(currentVector);
            }
        }
    }

    /// <summary>
    /// Convert.ToInt32 rounds half to even, so 2.5 hours shows as 2 and 3.5 hours as 4; the
    /// translated format string supplies the unit text.
    /// </summary>
    private string FormatMeasurement(double measurement, int memoryPresetIndex)
    {
        if (!GetWasEnoughDataMeasuredInMemory(memoryPresetIndex))
        {
            return UITranslator.GetString(ProFitStringEnums.ProFitStringKeys.DataLoggingNotEnoughDataForThisMemory);
        }

        return string.Format(CultureInfo.CurrentCulture, UITranslator.GetString(ProFitStringEnums.ProFitStringKeys.DataLogHoursLabelCurrentMemory), Convert.ToInt32(measurement));
    }

    /// <summary>
    /// Headers and rows apply the same supported-environment filter over the same mapping list,
    /// which keeps each percentage under its own column.
    /// </summary>
    private void CreateTimeSpentInSoundClassVectors()
    {
        // the feature environment mappings will be single or dual depending on what features show up in the instrument
        _featureEnvironmentMappings = DataLoggingViewModel.CreateFeatureEnvironmentMappings(_fittingInstrument);

        var supportedEnvironmentTypes = GetSupportedEnvironmentTypes(_fittingInstrument);

        // headers
        GridVectorItem headers = new GridVectorItem { Value = UITranslator.GetString(ProFitStringEnums.ProFitStringKeys.DataLogHeaderMode), IsHeader = true };
        GridVector vector = new GridVector();
        vector.Values.Add(headers);
        foreach (IFeatureEnvironmentMapping mapping in _featureEnvironmentMappings)
        {
            DataLoggingEnvironmentType type = mapping.GetEnvironmentTypeToUse(_fittingInstrument);
            if (supportedEnvironmentTypes.Contains(type))
            {
                vector.Values.Add(new GridVectorItem { Value = mapping.GetName(_fittingInstrument), IsHeader = true });
            }
        }
        TimeSpentPerSoundClass.Add(vector);

        // now the percentages for each environment
        foreach (var basePreset in PresetUtils.GetBaseMemoryIndicesForInstrument(_fittingInstrument.VirtualHearingAid))
        {
            var memory = GetDataLogMemory(_fittingInstrument, basePreset);
            if (memory == null)
            {
                continue;
            }

            bool wasEnoughDataMeasuredInThisMemoryType = GetWasEnoughDataMeasuredInMemory(basePreset);

            GridVector currentVector = new GridVector();
            currentVector.Values.Add(new GridVectorItem { Value = GetEnvironmentIndexAndNameString(basePreset), IsHeader = true });
            // Percentages for all supported environment types are gathered once per memory and
            // then looked up by type in the loop.
            EnvironmentPercentages percentages = CreateEnvironmentPercentages(_fittingInstrument, basePreset, supportedEnvironmentTypes);

            foreach (IFeatureEnvironmentMapping mapping in _featureEnvironmentMappings)
            {
                DataLoggingEnvironmentType type = mapping.GetEnvironmentTypeToUse(_fittingInstrument);
                if (supportedEnvironmentTypes.Contains(type))
                {
                    string environmentPercent = wasEnoughDataMeasuredInThisMemoryType ? string.Format(CultureInfo.CurrentCulture, "{0}%", percentages.GetPercentage(type))
                                                                                      : UITranslator.GetString(ProFitStringEnums.ProFitStringKeys.DataLoggingNotEnoughDataForThisMemory);
                    // A mapping unsupported for this memory always shows the not-enough-data text,
                    // even when the memory has enough data.
                    if (!mapping.IsSupported(_fittingInstrument, basePreset))
                    {
                        environmentPercent = UITranslator.GetString(ProFitStringEnums.ProFitStringKeys.DataLoggingNotEnoughDataForThisMemory);
                    }
                    currentVector.Values.Add(new GridVectorItem { Value = environmentPercent });
                }
            }

            TimeSpentPerSoundClass.Add(currentVector);
        }
    }

    /// <summary>
    /// Produces a header row with a label and seven input-level bands, then a single data row. Only
    /// memory index 0 is read, so this table does not vary per memory.
    /// </summary>
    private void CreateAverageInputLevelVectors()
    {
        // this is the header row
        GridVectorItem headersLabel = new GridVectorItem { Value = UITranslator.GetString(ProFitStringEnums.ProFitStringKeys.DataLogHeaderInputLevel), IsHeader = true };
        GridVectorItem headersColumn0 = new GridVectorItem { Value = UITranslator.GetString(ProFitStringEnums.ProFitStringKeys.DataLogAverageInputLevelsBelow52), IsHeader = true };
        GridVectorItem headersColumn1 = new GridVectorItem { Value = UITranslator.GetString(ProFitStringEnums.ProFitStringKeys.DataLogAverageInputLevels52To63), IsHeader = true };
        GridVectorItem headersColumn2 = new GridVectorItem { Value = UITranslator.GetString(ProFitStringEnums.ProFitStringKeys.DataLogAverageInputLevels63To80), IsHeader = true };
        GridVectorItem headersColumn3 = new GridVectorItem { Value = UITranslator.GetString(ProFitStringEnums.ProFitStringKeys.DataLogAverageInputLevels80To88), IsHeader = true };
        GridVectorItem headersColumn4 = new GridVectorItem { Value = UITranslator.GetString(ProFitStringEnums.ProFitStringKeys.DataLogAverageInputLevels88To95), IsHeader = true };
        GridVectorItem headersColumn5 = new GridVectorItem { Value = UITranslator.GetString(ProFitStringEnums.ProFitStringKeys.DataLogAverageInputLevels95To102), IsHeader = true };
        GridVectorItem headersColumn6 = new GridVectorItem { Value = UITranslator.GetString(ProFitStringEnums.ProFitStringKeys.DataLogAverageInputLevels102Above), IsHeader = true };
        GridVector vector = new GridVector
        {
            Values = new List<GridVectorItem>
            {
                headersLabel,
                headersColumn0,
                headersColumn1,
                headersColumn2,
                headersColumn3,
                headersColumn4,
                headersColumn5,
                headersColumn6
            }
        };
        AverageInputLevels.Add(vector);

        // now the percentages for each environment
        GridVector currentVector = new GridVector();
        currentVector.Values.Add(new GridVectorItem { Value = UITranslator.GetString(ProFitStringEnums.ProFitStringKeys.DataLogAverageInputLevels), IsHeader = true });

        int memoryIndex = 0;
        // Both the data check and the percentages use memory 0.
        bool wasEnoughDataMeasured = GetWasEnoughDataMeasuredInMemory(memoryIndex);
        int[] percentages = CalculateInputLevelPercentages(memoryIndex);

        // The cell count follows the length of the firmware mapping array, so the row lines up
        // with the seven band headers only when there are seven mappings.
        for (int inputLevelIndex = 0; inputLevelIndex < _firmwareInputLevelMappings.Length; inputLevelIndex++)
        {
            // A null percent value and insufficient data both produce the not-enough-data text for
            // that cell.
            int? percentValue = DataLogHelper.GetPercentValue(percentages, inputLevelIndex);

            string value = wasEnoughDataMeasured && percentValue != null
                ? string.Format(CultureInfo.CurrentCulture, "{0}%", percentValue)
                : UITranslator.GetString(ProFitStringEnums.ProFitStringKeys.DataLoggingNotEnoughDataForThisMemory);

            currentVector.Values.Add(new GridVectorItem { Value = value });
        }

        AverageInputLevels.Add(currentVector);
    }

    /// <summary>
    /// Grabs the relevant data from the provided data log and calculates the percentage of time that was spent in
    /// each input level category.
    /// </summary>
    /// <param name="memoryIndex">
    /// The index of the memory whose data log is read.
    /// </param>
    /// <returns>
    /// A distribution (based on application defined categories) of the input levels the user experienced.
    /// </returns>
    private int[] CalculateInputLevelPercentages(int? memoryIndex)
    {
        // An empty array is returned when no data-log memory exists, and GetPercentValue then
        // receives that empty array.
        IDataLogServicePreset dataLogMemory = GetDataLogMemory(_fittingInstrument, memoryIndex);
        if (dataLogMemory == null)
        {
            return new int[0];
        }

        int[] result = new int[_firmwareInputLevelMappings.Length];

        int sumOfPercentages = 0;

        for (int firmwareLevelIndex = 0; firmwareLevelIndex < _firmwareInputLevelMappings.Length; firmwareLevelIndex++)
        {
            result[firmwareLevelIndex] = 0;
            // Each application category sums several firmware levels. Each fraction is scaled to
            // percent and rounded away from zero before adding: for example, 0.125 and 0.2 become
            // 13 and 20, giving 33.
            foreach (FirmwareInputLevel firmwareLevel in _firmwareInputLevelMappings[firmwareLevelIndex].CombinedLevels)
            {
                result[firmwareLevelIndex] +=
                        Convert.ToInt32(
                            Math.Round(
                            dataLogMemory.UsagePercentagePerFirmwareInputLevel[firmwareLevel] *
                                       100, MidpointRounding.AwayFromZero));
            }
            sumOfPercentages += result[firmwareLevelIndex];
        }
        // As with the per-memory table, a sum of 0 means nothing was recorded and is left
        // uncorrected.
        if (sumOfPercentages != 100 && sumOfPercentages != 0)
        {
            DataLogHelper.CorrectPercentageRounding(result);
        }

        return result;
    }

    /// <summary>
    /// Read once when the instance is constructed; the array's length sets the column count in
    /// CreateAverageInputLevelVectors, and each element groups the firmware levels that feed one
    /// column.
    /// </summary>
    readonly DataLoggingViewModel.FirmwareInputLevelMapping[] _firmwareInputLevelMappings = DataLoggingViewModel.GetFirmwareInputLevelMappings();
    /// <summary>
    /// Backing fields for the bindable properties above; their setters assign them through
    /// SetProperty.
    /// </summary>
    DataLoggingEdgeModeViewModel _edgeModeControl;
    ObservableCollection<GridVector> _perMemoryUsage;
    ObservableCollection<GridVector> _timeSpentPerSoundClass;
    ObservableCollection<GridVector> _averageInputLevels;
    DataLogReportDeviceInformationViewModel _deviceInfo;
}
