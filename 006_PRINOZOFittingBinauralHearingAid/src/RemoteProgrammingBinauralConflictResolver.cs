/*
 * The resolver makes the manager set the cloud programming flag to true, and no side is chosen.
 * The resolver is supported only when both aids expose the remote programming feature.
 */
using PRINOZO.Common.ComponentFramework;
using PRINOZO.VirtualFitting.Features.Framework.Adjustments;
using PRINOZO.VirtualFitting.Features.RemoteProgramming;
using PRINOZO.VirtualFitting.HearingAid;
using PRINOZO.Common.ComponentFramework.Data;

namespace PRINOZO.Fitting.Binaural.HearingAid.BinauralConflictResolution
{
    public class RemoteProgrammingBinauralConflictResolver : IBinauralAutomaticConflictResolver, IBinauralConflictResolverSupport
    {
        private readonly BinauralConflictManager _manager;

        public RemoteProgrammingBinauralConflictResolver(BinauralConflictManager manager) => _manager = manager;

        public void ResolveAutomatically(Side? sideToCopyIntoFirstFitDevice)
        {
            // The side argument is unused, because the outcome is fixed at true whatever each aid
            // held.
            _manager.AutoResolveBoolVhaAdjustmentPositionsAsTrue(IsCloudProgrammingEnabled);
        }

        public bool IsConflictResolverSupportedBinaurally() => _manager.LeftAid.IsComponentSupported<IRemoteProgrammingFeature>() && _manager.RightAid.IsComponentSupported<IRemoteProgrammingFeature>();

        /// <summary>
        /// Yields null when the aid has no remote programming feature.
        /// </summary>
        private static IAdjustment<bool> IsCloudProgrammingEnabled(IVirtualHearingAid aid) => aid.GetComponent<IRemoteProgrammingFeature>()?.IsCloudProgrammingEnabled;
    }
}
