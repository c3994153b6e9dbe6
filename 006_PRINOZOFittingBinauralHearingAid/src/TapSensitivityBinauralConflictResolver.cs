/*
 * The resolver aligns tap sensitivity across both aids. The manager fetches each side's adjustment
 * through TapSensitivityAdjustment and passes the pair to ResolveTapSensitivity. Any mismatch
 * resets both sides to Nominal, regardless of master side. The resolver is supported only when
 * both aids expose the user controls feature.
 */
using PRINOZO.Common.ComponentFramework;
using PRINOZO.VirtualFitting.Features.Framework.Adjustments;
using PRINOZO.VirtualFitting.Features.UserControls;
using PRINOZO.VirtualFitting.HearingAid;
using PRINOZO.Common.ComponentFramework.Data;

namespace PRINOZO.Fitting.Binaural.HearingAid.BinauralConflictResolution
{
    public class TapSensitivityBinauralConflictResolver : IBinauralAutomaticConflictResolver, IBinauralConflictResolverSupport
    {
        private readonly BinauralConflictManager _manager;

        public TapSensitivityBinauralConflictResolver(BinauralConflictManager manager) => _manager = manager;

        public bool IsConflictResolverSupportedBinaurally() => _manager.LeftAid.IsComponentSupported<IUserControlsFeature>() && _manager.RightAid.IsComponentSupported<IUserControlsFeature>();

        public void ResolveAutomatically(Side? sideToCopyIntoFirstFitDevice)
        {
            _manager.AutoResolveVhaAdjustmentPositionsBySpecialRule(ResolveTapSensitivity, TapSensitivityAdjustment, sideToCopyIntoFirstFitDevice);
        }

        /// <summary>
        /// masterSide is not used. Matching positions are left as they are, and any difference sets
        /// both sides to Nominal, whichever side held the non-nominal value.
        /// </summary>
        private static void ResolveTapSensitivity(IAdjustment<TapSensitivity> leftAdjustment, IAdjustment<TapSensitivity> rightAdjustment, Side? masterSide)
        {
            if (leftAdjustment.Position == rightAdjustment.Position)
                return;

            leftAdjustment.Position = TapSensitivity.Nominal;
            rightAdjustment.Position = TapSensitivity.Nominal;
        }

        /// <summary>
        /// Null-conditional access yields null for a null aid or one without IUserControlsFeature.
        /// </summary>
        private static IAdjustment<TapSensitivity> TapSensitivityAdjustment(IVirtualHearingAid vha) => vha?.GetComponent<IUserControlsFeature>()?.TapSensitivity;
    }
}
