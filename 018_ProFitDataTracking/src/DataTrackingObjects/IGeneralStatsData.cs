/*
 * Declares general statistics for a data-tracking record: application, updater, user and module
 * details that callers may set, and read-only facts about the machine, display, operating system
 * and browser.
 */
using System.Xml.Serialization;

namespace ProFit.DataTracking.DataTrackingObjects
{
    public interface IGeneralStatsData
    {
		string InspireVersion { get; set; }

		bool IsUpdaterInstalled { get; set; }

		bool IsUpdaterOn { get; set; }

		string UpdaterGUID { get; set; }

		string UserPreferences { get; set; }

		string ProgrammerNames { get; set; }

		/// <summary>
		/// From here down, only ModulesInstalled has a setter, so the implementing type must supply
		/// the rest itself.
		/// </summary>
		string MachineName { get;  }

		string OfficeSystem { get;  }

		string ActiveOfficeSystem { get;  }

		string ActiveOfficeSystemMode { get;  }

		string CpuSpeeds { get; }

		string CPUName { get; }

		/// <summary>
		/// The byte and short types cap these values at 255 and 32767.
		/// </summary>
		byte GraphicsTier { get; }

		string HighestDotNetVersion { get; }

		byte ScreenCount { get; }

		short PrimaryScreenResolutionWidth { get; }

		short PrimaryScreenResolutionHeight { get; }

		string SupportsTouch { get; }

		string VideoCards { get; }

		short OSBitWidth { get; }

		string ChassisTypes { get; }

		short FontSize { get; }

		string BrowserName { get; }

		string BrowserVersion { get; }

		string ModulesInstalled { get; set; }

		string CurrentUserAdminStatus { get; }
    }
}
