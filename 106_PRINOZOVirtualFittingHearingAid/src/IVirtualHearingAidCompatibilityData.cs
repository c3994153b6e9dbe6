using PRINOZO.Common.Definition.FirmwareStructures;
using PRINOZO.TeldeLia.Definition.ProductStructures;
using PRINOZO.VirtualFitting.ComponentFramework.Data;

namespace PRINOZO.VirtualFitting.HearingAid
{
    /// <summary>
    /// What a saved session keeps of its virtual hearing aid to decide, without rebuilding it, whether the session
    /// fits a connected hearing aid.
    /// </summary>
    public interface IVirtualHearingAidCompatibilityData
    {
        IHearingAidConfiguration HearingAidConfiguration { get; }
        FirmwareConfigurationVersion FirmwareConfigurationVersion { get; }
        /// <summary>The fit depth, or null when the hearing aid has none.</summary>
        FitDepth FitDepth { get; }
        bool IsScifAllowed { get; }
    }
}
