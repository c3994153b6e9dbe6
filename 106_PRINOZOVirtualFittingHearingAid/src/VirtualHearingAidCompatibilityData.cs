/*
 * Immutable holder for a hearing aid configuration, a firmware configuration version, a fit depth
 * and the IsScifAllowed flag. The constructor stores its arguments without null checks, and the
 * get-only properties return them as given.
 */
using PRINOZO.Common.Definition.FirmwareStructures;
using PRINOZO.TeldeLia.Definition.ProductStructures;
using PRINOZO.VirtualFitting.ComponentFramework.Data;

namespace PRINOZO.VirtualFitting.HearingAid
{
    /// <summary>The compatibility data of a virtual hearing aid, as a session stores it.</summary>
    public class VirtualHearingAidCompatibilityData : IVirtualHearingAidCompatibilityData
    {
        public VirtualHearingAidCompatibilityData(
            IHearingAidConfiguration hearingAidConfiguration,
            FirmwareConfigurationVersion firmwareConfigurationVersion,
            FitDepth fitDepth,
            bool isScifAllowed)
        {
            // Reference arguments are stored by reference rather than copied.
            HearingAidConfiguration = hearingAidConfiguration;
            FirmwareConfigurationVersion = firmwareConfigurationVersion;
            FitDepth = fitDepth;
            IsScifAllowed = isScifAllowed;
        }

        public IHearingAidConfiguration HearingAidConfiguration { get; }
        public FirmwareConfigurationVersion FirmwareConfigurationVersion { get; }
        public FitDepth FitDepth { get; }
        public bool IsScifAllowed { get; }
    }
}
