using PRINOZO.Common.ComponentFramework;
using PRINOZO.Common.ComponentFramework.Data;
using PRINOZO.VirtualFitting.Features.Framework.Adjustments;
using PRINOZO.VirtualFitting.Features.VolumeControl;
using PRINOZO.VirtualFitting.HearingAid;

namespace PRINOZO.Fitting.Binaural.HearingAid.BinauralConflictResolution
{
    /// <summary>
    /// Aligns the volume control setting that the feature does not synchronize itself (its own rule writes a common
    /// step size, reserve gain and attenuation limit): the volume reset on a preset change is turned on in both aids
    /// where one has it, whatever side is chosen.
    /// </summary>
    public class VolumeControlBinauralConflictResolver : IBinauralAutomaticConflictResolver, IBinauralConflictResolverSupport
    {
        private readonly BinauralConflictManager _manager;

        public VolumeControlBinauralConflictResolver(BinauralConflictManager manager) => _manager = manager;

        public void ResolveAutomatically(Side? sideToCopyIntoFirstFitDevice)
        {
            _manager.AutoResolveBoolVhaAdjustmentPositionsAsTrue(IsResetVolumeOnPresetChangeEnabled);
        }

        public bool IsConflictResolverSupportedBinaurally() => _manager.LeftAid.IsComponentSupported<IVolumeControlFeature>() && _manager.RightAid.IsComponentSupported<IVolumeControlFeature>();

        /// <summary>
        /// Returns null when the aid lacks the volume control feature.
        /// </summary>
        private static IAdjustment<bool> IsResetVolumeOnPresetChangeEnabled(IVirtualHearingAid aid) => aid.GetComponent<IVolumeControlFeature>()?.IsResetVolumeOnPresetChangeEnabled;
    }
}
