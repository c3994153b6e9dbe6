/*
 * Read-only contract for the main data log report page of one side. It supplies a header, device
 * information, and usage texts for the full log, time worn, time streaming and the last four
 * batteries. It also gives progress bars for user volume and tinnitus level, grids of usage per
 * memory, sound class and input level, and flags for battery life, gain adaptation and tinnitus
 * measurement.
 */
using System.Collections.ObjectModel;
using ProFit.Application.FittingViews.DataLogging;
using ProFit.Application.FittingViews.Reports.FittingReport.Data;
using ProFit.Framework.Components;

namespace ProFit.Application.FittingViews.Reports.DataLog;

internal interface IDataLogMainPageViewModel
{
    FittingSide Side { get; }

    string Header { get; }

    DataLogReportDeviceInformationViewModel DeviceInformation { get; }

    bool IsBatteryLifeApplicable { get; }

    bool ShowTimeSpentAndGainAdaptation { get; }

    string FullDataLog { get; }

    string Last4Batteries { get; }

    string TimeWorn { get; }

    string TimeStreaming { get; }

    IProgressBarViewModel UserVolume { get; }

    IProgressBarViewModel TinnitusLevel { get; }

    ObservableCollection<GridVector> PerMemoryUsage { get; }

    ObservableCollection<GridVector> TimeSpentPerSoundClass { get; }

    bool TinnitusMeasurementExists { get; }

    ObservableCollection<GridVector> AverageInputLevels { get; }

    DataLogVolumeControlType CurrentVolumeControlType { get; }

    DataLoggingEdgeModeViewModel EdgeModeControl { get; }
}
