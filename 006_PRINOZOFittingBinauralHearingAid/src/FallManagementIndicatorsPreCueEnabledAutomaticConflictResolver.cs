/*
 * Automatically aligns the pre-cue enabled setting of each fall-management indicator across both
 * aids. ResolveAutomatically needs a side. For each fall-management indicator event it asks the
 * manager to apply a special rule, which sets the slave indicator's PreCueEnabled to match the
 * master side. Binaural support requires the indicators feature on both aids.
 */
using PRINOZO.Common.Extensions.System;
using PRINOZO.VirtualFitting.Features.Indicators;

namespace PRINOZO.Fitting.Binaural.HearingAid.BinauralConflictResolution
{
    public class FallManagementIndicatorsPreCueEnabledAutomaticConflictResolver : IBinauralAutomaticConflictResolver, IBinauralConflictResolverSupport
    {
        private readonly BinauralConflictManager _manager;

        public FallManagementIndicatorsPreCueEnabledAutomaticConflictResolver(BinauralConflictManager manager)
        {
            _manager = manager;
        }

        public void ResolveAutomatically(Common.ComponentFramework.Data.Side? sideToCopyIntoFirstFitDevice)
        {
            // The side must have a value, because Value is read in the loop below.
            sideToCopyIntoFirstFitDevice.ThrowIfHasNoValue("sideToCopyIntoFirstFitDevice");
            foreach (IndicatorEvent indicatorKey in IndicatorEvent.FallManagementIndicators)
            {
                // Each event is cast to a string to build the indicator key the manager resolves.
                _manager.AutoResolveIndicatorConflictBySpecialRule(ResolveFallManagementIndicatorPreCueEnabled, sideToCopyIntoFirstFitDevice.Value, new IndicatorKey((string)indicatorKey));
            }
        }

        private void ResolveFallManagementIndicatorPreCueEnabled(IIndicator leftIndicator, IIndicator rightIndicator, Common.ComponentFramework.Data.Side masterSide)
        {
            // The selector tells the shared helper which indicator adjustment to copy from master
            // to slave.
            BinauralConflictManager.SetSlaveIndicatorAdjustmentPositionToMatchMaster(masterSide, leftIndicator, rightIndicator, i => i.PreCueEnabled);
        }

        public bool IsConflictResolverSupportedBinaurally()
        {
            return _manager.LeftAid.IsComponentSupported<IIndicatorsFeature>(false) && _manager.RightAid.IsComponentSupported<IIndicatorsFeature>(false);
        }
    }
}
