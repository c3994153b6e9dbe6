/*
 * Supplies fixed sample data for the main data log report page, so its layout can be previewed
 * without a connected device. The constructor fills in the device details, three tables and two
 * progress-bar models, and the remaining members return constants. Each table is an
 * ObservableCollection of GridVector rows: a header row of column titles, then one data row whose
 * first cell labels the row, so cells line up by index.
 */
using System.Collections.Generic;
using ProFit.Application.FittingViews.DataLogging;
using ProFit.Application.FittingViews.Reports.FittingReport.Data;
using ProFit.Framework.Components;

namespace ProFit.Application.FittingViews.Reports.DataLog
{
    /// <summary>
    /// Implements IDataLogMainPageViewModel with hard-coded values; nothing is read from a device,
    /// and nothing here changes the values after construction.
    /// </summary>
    internal class DataLogMainPageDesignTimeViewModel : IDataLogMainPageViewModel
    {
        public DataLogMainPageDesignTimeViewModel()
        {
            // Side and Header are expression-bodied members, so they can be read here before
            // anything else is set; SideName takes whichever ear label Header picks for the fixed
            // Right side.
            DeviceInformation = new DataLogReportDeviceInformationViewModel
            {
                Model = "Muse 12400 Micro RIC 312t",
                Matrix = "155/50",
                Firmware = "4.3.2.6",
                SerialNumber = "15182238",
                FittingFormula = "e-Stat",
                DataLogDates = "12/14/15 - 2/12/16",
                Side = Side,
                SideName = Header
            };

            // Each collection must be created before its Build method runs, because those methods
            // call Add on the property and would throw a NullReferenceException on a null
            // collection.
            PerMemoryUsage = new System.Collections.ObjectModel.ObservableCollection<GridVector>();
            BuildPerMemoryUsage();

            // The volume scale runs from 0 to 32 in eight steps of 4 and is programmed at the
            // midpoint, 16; the selected range spans 0 to 16. FormattedSelectionRange is a fixed
            // label and is not computed from these numbers.
            UserVolume = new DesignTimeStimulusData
            {
                AverageStep = 4,
                SelectionRangeMaximum = 16,
                SelectionRangeMinimum = 0,
                Side = Side,
                MaximumSetting = 32,
                MinimumSetting = 0,
                ProgrammedSetting = 16,
                Steps = new List<int> {4, 8, 12, 16, 20, 24, 28, 32},
                FormattedSelectionRange = "8dB Range"
            };

            // Uses the same numbers as UserVolume but is a separate instance, so the two bars do
            // not share an object.
            TinnitusLevel = new DesignTimeStimulusData
            {
                AverageStep = 4,
                SelectionRangeMaximum = 16,
                SelectionRangeMinimum = 0,
                Side = Side,
                MaximumSetting = 32,
                MinimumSetting = 0,
                ProgrammedSetting = 16,
                Steps = new List<int> {4, 8, 12, 16, 20, 24, 28, 32},
                FormattedSelectionRange = "8dB Range"
            };

            TimeSpentPerSoundClass = new System.Collections.ObjectModel.ObservableCollection<GridVector>();
            BuildTimePerSoundClass();

            AverageInputLevels = new System.Collections.ObjectModel.ObservableCollection<GridVector>();
            BuildAverageInputLevels();
        }

        /// <summary>
        /// Builds a two-row table: eight column titles, then one row whose labelled first cell is
        /// followed by seven percentages, one for each sound class column.
        /// </summary>
        private void BuildTimePerSoundClass()
        {
            var timeSpentPerSoundClassHeader = new GridVectorItem {Value = "zMemory", IsHeader = true};
            var timeSpentPerSoundClassQuiet = new GridVectorItem {Value = "zQuiet", IsHeader = true};
            var timeSpentPerSoundClassSpeech = new GridVectorItem {Value = "zSpeech", IsHeader = true};
            var timeSpentPerSoundClassNoise = new GridVectorItem {Value = "zNoise", IsHeader = true};
            var timeSpentPerSoundClassSpeechInNoise = new GridVectorItem {Value = "zSpeech In Noise", IsHeader = true};
            var timeSpentPerSoundClassMachineNoise = new GridVectorItem {Value = "zMachine Noise", IsHeader = true};
            var timeSpentPerSoundClassMusic = new GridVectorItem {Value = "zMusic", IsHeader = true};
            var timeSpentPerSoundClassWind = new GridVectorItem {Value = "zWind", IsHeader = true};
            // Item 0 is a header cell that names the row; items 1 to 7 line up with the seven
            // sound class titles in the header row built below.
            var timeSpentPerSoundClassValuesNormal = new List<GridVectorItem>
            {
                new GridVectorItem {Value = "1-*Normal", IsHeader = true},
                new GridVectorItem {Value = "15%"},
                new GridVectorItem {Value = "29%"},
                new GridVectorItem {Value = "52%"},
                new GridVectorItem {Value = "1%"},
                new GridVectorItem {Value = "1%"},
                new GridVectorItem {Value = "1%"},
                new GridVectorItem {Value = "1%"}
            };
            var gridVectorTimeSpentPerSoundClassHeader = new GridVector
            {
                Values = new List<GridVectorItem>
                {
                    timeSpentPerSoundClassHeader,
                    timeSpentPerSoundClassQuiet,
                    timeSpentPerSoundClassSpeech,
                    timeSpentPerSoundClassNoise,
                    timeSpentPerSoundClassSpeechInNoise,
                    timeSpentPerSoundClassMachineNoise,
                    timeSpentPerSoundClassMusic,
                    timeSpentPerSoundClassWind
                }
            };
            var gridVectorTimeSpentPerSoundClassValuesNormal = new GridVector {Values = timeSpentPerSoundClassValuesNormal};
            // The header row is added first, so it sits at index 0, above the data row.
            TimeSpentPerSoundClass.Add(gridVectorTimeSpentPerSoundClassHeader);
            TimeSpentPerSoundClass.Add(gridVectorTimeSpentPerSoundClassValuesNormal);
        }

        /// <summary>
        /// Follows the same two-row pattern with six columns: the memory label, average input, time
        /// in memory, omni share, directional share and directional setting.
        /// </summary>
        private void BuildPerMemoryUsage()
        {
            var perMemoryUsageHeader = new GridVectorItem {Value = "zMemory", IsHeader = true};
            var perMemoryUsageInput = new GridVectorItem {Value = "zAvg Input (SPL)", IsHeader = true};
            var perMemoryUsageTime = new GridVectorItem {Value = "zTime in Memory", IsHeader = true};
            var perMemoryUsageOmni = new GridVectorItem {Value = "zOmni", IsHeader = true};
            var perMemoryUsageDirectional = new GridVectorItem {Value = "zDirectional", IsHeader = true};
            var perMemoryUsageDirectionalSetting = new GridVectorItem {Value = "zDirectional Setting", IsHeader = true};
            // Values map to columns by index: 59 dB average input, 20% of time in this memory, 74%
            // omni, 26% directional and the Adaptive setting.
            var perMemoryUsageValuesNormal = new List<GridVectorItem>
            {
                new GridVectorItem {Value = "1-*Normal", IsHeader = true},
                new GridVectorItem {Value = "59 dB"},
                new GridVectorItem {Value = "20%"},
                new GridVectorItem {Value = "74%"},
                new GridVectorItem {Value = "26%"},
                new GridVectorItem {Value = "Adaptive"}
            };
            var gridVectorPerMemoryUsageHeader = new GridVector
            {
                Values = new List<GridVectorItem>
                {
                    perMemoryUsageHeader,
                    perMemoryUsageInput,
                    perMemoryUsageTime,
                    perMemoryUsageOmni,
                    perMemoryUsageDirectional,
                    perMemoryUsageDirectionalSetting
                }
            };
            var gridVectorPerMemoryUsageValuesNormal = new GridVector {Values = perMemoryUsageValuesNormal};
            PerMemoryUsage.Add(gridVectorPerMemoryUsageHeader);
            PerMemoryUsage.Add(gridVectorPerMemoryUsageValuesNormal);
        }

        /// <summary>
        /// Builds a two-row table of input-level bands: the first header cell titles the unit
        /// column, and the next seven cover the bands from below 40 up to 90 and above.
        /// </summary>
        private void BuildAverageInputLevels()
        {
            var averageInputLevelDb = new GridVectorItem {Value = "db (SPL)", IsHeader = true};
            var averageInputLevelLess40 = new GridVectorItem { Value = "<40", IsHeader = true };
            var averageInputLevel4049 = new GridVectorItem { Value = "z40-49", IsHeader = true };
            var averageInputLevel5059 = new GridVectorItem { Value = "z50-59", IsHeader = true };
            var averageInputLevel6069 = new GridVectorItem { Value = "z60-69", IsHeader = true };
            var averageInputLevel7079 = new GridVectorItem { Value = "70-79", IsHeader = true };
            var averageInputLevel8089 = new GridVectorItem { Value = "80-89", IsHeader = true };
            var averageInputLevelGreaterEqual90 = new GridVectorItem { Value = "z>90", IsHeader = true };
            // The row label takes index 0, which leaves seven percentages for the seven level
            // bands.
            var averageInputLevelValuesNormal = new List<GridVectorItem>
            {
                new GridVectorItem {Value = "Average Time", IsHeader = true},
                new GridVectorItem {Value = "15%"},
                new GridVectorItem {Value = "29%"},
                new GridVectorItem {Value = "52%"},
                new GridVectorItem {Value = "1%"},
                new GridVectorItem {Value = "1%"},
                new GridVectorItem {Value = "1%"},
                new GridVectorItem {Value = "1%"}
            };
            var gridVectorAverageInputLevelHeader = new GridVector
            {
                Values = new List<GridVectorItem>
                {
                    averageInputLevelDb,
                    averageInputLevelLess40,
                    averageInputLevel4049,
                    averageInputLevel5059,
                    averageInputLevel6069,
                    averageInputLevel7079,
                    averageInputLevel8089,
                    averageInputLevelGreaterEqual90
                }
            };
            var gridVectorAverageInputLevelValuesNormal = new GridVector { Values = averageInputLevelValuesNormal };
            AverageInputLevels.Add(gridVectorAverageInputLevelHeader);
            AverageInputLevels.Add(gridVectorAverageInputLevelValuesNormal);
        }

        public System.Collections.ObjectModel.ObservableCollection<GridVector> AverageInputLevels { get; }

        public DataLogReportDeviceInformationViewModel DeviceInformation { get; }

        /// <summary>
        /// These are constant flags: battery life is marked not applicable, while time spent with
        /// gain adaptation and the tinnitus measurement are both marked present.
        /// </summary>
        public bool IsBatteryLifeApplicable => false;

        public bool ShowTimeSpentAndGainAdaptation => true;

        public string FullDataLog => "Unknown";

        /// <summary>
        /// Returns "Right Ear" when Side.IsSideIncluded(FittingSide.Right) is true and "Left Ear"
        /// otherwise; there is no separate label for both ears.
        /// </summary>
        public string Header => Side.IsSideIncluded(FittingSide.Right) ? "Right Ear" : "Left Ear";

        public string Last4Batteries => "120 hours";

        public System.Collections.ObjectModel.ObservableCollection<GridVector> PerMemoryUsage { get; }

        /// <summary>
        /// Fixed to Right; DeviceInformation, both progress bars and Header all read this value.
        /// </summary>
        public FittingSide Side => FittingSide.Right;

        public System.Collections.ObjectModel.ObservableCollection<GridVector> TimeSpentPerSoundClass { get; }

        public string TimeStreaming => "3 hours";

        public string TimeWorn => "14 hours";

        public bool TinnitusMeasurementExists => true;

        public IProgressBarViewModel TinnitusLevel { get; }

        public IProgressBarViewModel UserVolume { get; }

        public DataLogVolumeControlType CurrentVolumeControlType => DataLogVolumeControlType.Digital;

        /// <summary>
        /// Returns null, so no edge-mode view model is supplied to the page.
        /// </summary>
        public DataLoggingEdgeModeViewModel EdgeModeControl => null;
    }
}
