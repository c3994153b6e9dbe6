/*
 * Keeps the phone-call contextual UI setting consistent across the two aids. It hands the manager
 * a selector that reads that boolean adjustment from an aid, and a rule that picks a side when
 * only one aid has the setting on.
 */
using PRINOZO.Common.ComponentFramework.Data;
using PRINOZO.VirtualFitting.Features.Framework.Adjustments;
using PRINOZO.VirtualFitting.Features.UserControls;
using PRINOZO.VirtualFitting.HearingAid;

namespace PRINOZO.Fitting.Binaural.HearingAid.BinauralConflictResolution
{
    public class ContextualUIBinauralConflictResolver : IBinauralAutomaticConflictResolver, IBinauralConflictResolverSupport
    {
        private readonly BinauralConflictManager _manager;

        public ContextualUIBinauralConflictResolver(BinauralConflictManager manager)
        {
            _manager = manager;
        }

        public bool IsConflictResolverSupportedBinaurally()
        {
            return _manager.LeftAid.IsComponentSupported<IUserControlsFeature>() && _manager.RightAid.IsComponentSupported<IUserControlsFeature>();
        }

        public void ResolveAutomatically(Side? sideToCopyIntoFirstFitDevice)
        {
            // The side argument is ignored; the side comes only from GetMasterSide.
            _manager.AutoResolveVhaAdjustmentPositions(GetMasterSide, PhoneCallContextualUIEnabled);
        }

        /// <summary>
        /// Left on and right off gives Left, and the reverse gives Right; when both match, the
        /// enum's default value is returned.
        /// </summary>
        private static Side GetMasterSide(IAdjustment<bool> leftAdjustment, IAdjustment<bool> rightAdjustment)
        {
            if (leftAdjustment.Position && !rightAdjustment.Position)
            {
                return Side.Left;
            }
            else if (rightAdjustment.Position && !leftAdjustment.Position)
            {
                return Side.Right;
            }
            return default(Side);
        }

        private static IAdjustment<bool> PhoneCallContextualUIEnabled(IVirtualHearingAid aid)
        {
            // Null when the aid has no user-controls component.
            return aid.GetComponent<IUserControlsFeature>()?.IsPhoneCallContextualUIEnabled;
        }
    }
}
