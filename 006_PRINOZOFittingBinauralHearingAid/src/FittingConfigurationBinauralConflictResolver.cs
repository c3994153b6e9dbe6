/*
 * Resolves two boolean fitting-configuration settings automatically. An accessor for each is
 * handed to the manager's resolve-as-true routine, first IsScifEnabled and then
 * IsPatientBleBlocked. Binaural support requires the fitting-configuration feature on both aids.
 */
using PRINOZO.VirtualFitting.Features.Framework.Adjustments;
using PRINOZO.VirtualFitting.Features.FittingConfiguration;
using PRINOZO.VirtualFitting.HearingAid;

namespace PRINOZO.Fitting.Binaural.HearingAid.BinauralConflictResolution
{
    public class FittingConfigurationBinauralConflictResolver : IBinauralAutomaticConflictResolver, IBinauralConflictResolverSupport
    {
        private readonly BinauralConflictManager _manager;
        public void ResolveAutomatically(Common.ComponentFramework.Data.Side? sideToCopyIntoFirstFitDevice)
        {
            // Each setting is resolved separately, so one outcome does not depend on the other.
            _manager.AutoResolveBoolVhaAdjustmentPositionsAsTrue(IsScifEnabled);

            _manager.AutoResolveBoolVhaAdjustmentPositionsAsTrue(IsPatientBleBlocked);
        }

        public FittingConfigurationBinauralConflictResolver(BinauralConflictManager manager)
        {
            _manager = manager;
        }

        public bool IsConflictResolverSupportedBinaurally()
        {
            return _manager.LeftAid.IsComponentSupported<IFittingConfigurationFeature>(false) && _manager.RightAid.IsComponentSupported<IFittingConfigurationFeature>(false);
        }

        /// <summary>
        /// Both accessors return null when the aid lacks the fitting-configuration feature.
        /// </summary>
        private static IAdjustment<bool> IsScifEnabled(IVirtualHearingAid aid) => aid.GetComponent<IFittingConfigurationFeature>()?.IsScifEnabled;

        private static IAdjustment<bool> IsPatientBleBlocked(IVirtualHearingAid aid) => aid.GetComponent<IFittingConfigurationFeature>()?.IsPatientBleBlocked;
    }
}
