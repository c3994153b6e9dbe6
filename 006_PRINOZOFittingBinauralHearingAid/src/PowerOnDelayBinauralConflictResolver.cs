/*
 * The resolver aligns the power-on delay of the left and right aids. The manager fetches each
 * aid's adjustment through GetPowerOnDelayAdjustment and passes the pair to ResolvePowerOnDelay.
 * The rule ignores the master side. A side still at the default Short takes the other side's
 * value, and any other mismatch becomes Medium on both.
 */
using PRINOZO.Common.ComponentFramework;
using PRINOZO.Common.ComponentFramework.Data;
using PRINOZO.VirtualFitting.Features.Framework.Adjustments;
using PRINOZO.VirtualFitting.Features.PowerManagement;
using PRINOZO.VirtualFitting.HearingAid;

namespace PRINOZO.Fitting.Binaural.HearingAid.BinauralConflictResolution
{
    public class PowerOnDelayBinauralConflictResolver : IBinauralAutomaticConflictResolver, IBinauralConflictResolverSupport
    {
        /// <summary>
        /// Short is treated as the unchanged default, so a side holding it gives way to the other
        /// side's value.
        /// </summary>
        private static readonly PowerOnDelayLength _defaultPowerOnDelayLength = PowerOnDelayLength.Short;

        private readonly BinauralConflictManager _manager;

        public PowerOnDelayBinauralConflictResolver(BinauralConflictManager manager) => _manager = manager;

        public bool IsConflictResolverSupportedBinaurally() => _manager.LeftAid.IsComponentSupported<IPowerManagementFeature>() && _manager.RightAid.IsComponentSupported<IPowerManagementFeature>();

        public void ResolveAutomatically(Side? sideToCopyIntoFirstFitDevice)
        {
            _manager.AutoResolveVhaAdjustmentPositionsBySpecialRule(ResolvePowerOnDelay, GetPowerOnDelayAdjustment, sideToCopyIntoFirstFitDevice);
        }

        /// <summary>
        /// masterSide is ignored. For example, left Short and right Medium gives Medium on both.
        /// Two different values, neither of them Short, also give Medium on both.
        /// </summary>
        private static void ResolvePowerOnDelay(IAdjustment<PowerOnDelayLength> leftAdjustment, IAdjustment<PowerOnDelayLength> rightAdjustment, Side? masterSide)
        {
            if (leftAdjustment.Position == rightAdjustment.Position)
                return;

            if (leftAdjustment.Position == _defaultPowerOnDelayLength || rightAdjustment.Position == _defaultPowerOnDelayLength)
            {
                // Picks whichever side is not Short. The two sides differ at this point, so
                // exactly one of them holds Short.
                var sensitivityValue = leftAdjustment.Position == _defaultPowerOnDelayLength ? rightAdjustment.Position : leftAdjustment.Position;
                leftAdjustment.Position = sensitivityValue;
                rightAdjustment.Position = sensitivityValue;
                return;
            }

            leftAdjustment.Position = PowerOnDelayLength.Medium;
            rightAdjustment.Position = PowerOnDelayLength.Medium;
        }

        /// <summary>
        /// Returns null when the aid is null or has no power management feature.
        /// </summary>
        private static IAdjustment<PowerOnDelayLength> GetPowerOnDelayAdjustment(IVirtualHearingAid vha) => vha?.GetComponent<IPowerManagementFeature>()?.PowerOnDelay;
    }
}
