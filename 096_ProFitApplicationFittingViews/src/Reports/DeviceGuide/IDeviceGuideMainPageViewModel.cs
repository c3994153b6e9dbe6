/*
 * Read-only contract for a device guide report page: left and right device info, a list of
 * subsections, feature flags and text values, and the memory table view model it shows.
 */
using ProFit.Application.FittingViews.Reports.DeviceGuide.MemoryTable;
using ProFit.Controls.General.WPF;
using System.Collections.ObjectModel;

namespace ProFit.Application.FittingViews.Reports.DeviceGuide
{
    /// <summary>
    /// Represents the main page view model for generic sections containing list of items
    /// supporting subheaders.
    /// </summary>
    public interface IDeviceGuideMainPageViewModel
    {
        DeviceInfoViewModel LeftDevice { get; }

        DeviceInfoViewModel RightDevice { get; }

        /// <summary>
        /// An ObservableCollection, so bound views see sections as they are added or removed.
        /// </summary>
        ObservableCollection<DeviceGuideSubSectionViewModel> LevelSections { get; }

        bool SupportsTruLink { get; }

        bool SupportsMyZenrovio { get; }

        string TruLinkText { get; }

        string RemoteProgrammingToken { get; }

        bool RemoteProgrammingTokenAvailable { get; }

        bool HasSleepMode { get; }

        bool IsCrosFitting { get; }

        bool CanShowIndicators { get; }

        DualStyleTextBlockViewModel ProgramText { get; }

        bool HasProgramsAndCanChangeThem { get; }

        /// <summary>
        /// Table view model for the memory table, built from the MemoryTable namespace types.
        /// </summary>
        GenericTableViewModel MemoryTableViewModel { get; }

        bool SplitIndicators { get; }
    }
}
