using PRINOZO.VirtualFitting.Features.Framework;
using PRINOZO.VirtualFitting.Features.Framework.Adjustments;

namespace PRINOZO.VirtualFitting.Features.PowerManagement
{
    /// <summary>
    /// Describes the contract for the Power Management feature.
    /// </summary>
    public interface IPowerManagementFeature : IFeature
    {
        /// <summary>
        /// Gets the power on delay.
        /// </summary>
        IAdjustment<PowerOnDelayLength> PowerOnDelay { get; }

        /// <summary>
        /// If true, the instrument needs to be power cycled before Manual Sync will write Global_MainPowerStatus to
        /// indicate sleep mode. This makes it so that the (firm) sleep mode activation timeout does not take place. This flag is
        /// provided as a means to turn off auto-sleep for functionality black box testing.
        /// </summary>
        IAdjustment<bool> IsAutoSleepEnabled { get; }
    }
}
