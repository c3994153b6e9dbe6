using System.Collections.Generic;
using System.Linq;
using PRINOZO.Common.ComponentFramework;
using PRINOZO.Common.ComponentFramework.Data;
using PRINOZO.VirtualFitting.Features.Framework.Adjustments;
using PRINOZO.VirtualFitting.Features.UserControls;
using PRINOZO.VirtualFitting.HearingAid;

namespace PRINOZO.Fitting.Binaural.HearingAid.BinauralConflictResolution
{
    /// <summary>
    /// Keeps the gestures that work across both aids (a binaural direction such as "right raises, left lowers", and
    /// power off where the pair switches off together) the same on both sides. Differences are listed for the
    /// clinician; after the manual choices a direction the other side does not share is given up.
    /// </summary>
    public class UserControlDirectionConflictResolver : IBinauralConflictResolver, IBinauralConflictResolverSupport, IBinauralAutomaticConflictResolver
    {
        private readonly BinauralConflictManager _manager;

        public UserControlDirectionConflictResolver(BinauralConflictManager manager)
        {
            _manager = manager;
        }

        public IEnumerable<Conflict> GetConflicts()
        {
            var conflicts = _manager.GetConflictBetweenTwoAdjustmentPositionSets<UserControlGesture, UserControlFunction>(Gestures, EitherIsBinauralFunction);
            foreach (var conflict in conflicts)
            {
                SetUpConflictParameters(conflict);
            }

            return conflicts;
        }

        public void Resolve(Side sideChosen)
        {
            _manager.SetSlaveVhaAdjustmentSetPositionsToMatchMaster<UserControlGesture, UserControlFunction>(sideChosen, Gestures, EitherIsBinauralFunction);
        }

        /// <summary>
        /// The first-fit side, when given, is copied; otherwise the side whose gesture is no binaural function wins, so
        /// a direction the other side lacks does not stay on one aid alone.
        /// </summary>
        public void ResolveAutomatically(Side? sideToCopyIntoFirstFitDevice)
        {
            _manager.AutoResolveVhaAdjustmentSetPositions<UserControlGesture, UserControlFunction>(
                (left, right) => GetMasterSide(left, right, sideToCopyIntoFirstFitDevice), Gestures);
        }

        public bool IsConflictResolverSupportedBinaurally()
        {
            return _manager.LeftAid.IsComponentSupported<IUserControlsFeature>() && _manager.RightAid.IsComponentSupported<IUserControlsFeature>();
        }

        private Side GetMasterSide(IAdjustment<UserControlFunction> leftAdjustment, IAdjustment<UserControlFunction> rightAdjustment, Side? sideToCopyIntoFirstFitDevice)
        {
            if (leftAdjustment.Position == rightAdjustment.Position || !EitherIsBinauralFunction(leftAdjustment, rightAdjustment))
            {
                return Side.None;
            }

            if (sideToCopyIntoFirstFitDevice != null)
            {
                return sideToCopyIntoFirstFitDevice.Value;
            }

            if (!IsBinauralFunction(leftAdjustment.Position))
            {
                return Side.Left;
            }

            return IsBinauralFunction(rightAdjustment.Position) ? Side.None : Side.Right;
        }

        private bool EitherIsBinauralFunction(IAdjustment<UserControlFunction> firstAdjustment, IAdjustment<UserControlFunction> secondAdjustment)
        {
            return IsBinauralFunction(firstAdjustment.Position) || IsBinauralFunction(secondAdjustment.Position);
        }

        private bool IsBinauralFunction(UserControlFunction function)
        {
            return function.IsBinauralCompositeDirection() || (function.IsPowerOff() && _manager.SupportsE2EPowerOff(_manager.FirmwarePlatform));
        }

        private static void SetUpConflictParameters(Conflict conflict)
        {
            conflict.AdjustmentName = AdjustmentName.GestureAdjustments;
            conflict.PairingConflictCategory = PairingConflictCategory.SetButtonAssignment;
        }

        /// <summary>
        /// The gestures as the manager's set methods take them; empty when the aid lacks the user controls feature.
        /// </summary>
        private static IDictionary<UserControlGesture, IAdjustment<UserControlFunction>> Gestures(IVirtualHearingAid aid)
        {
            var gestures = aid.GetComponent<IUserControlsFeature>()?.Gestures;
            return gestures == null
                ? new Dictionary<UserControlGesture, IAdjustment<UserControlFunction>>()
                : gestures.ToDictionary(gesture => gesture.Key, gesture => (IAdjustment<UserControlFunction>)gesture.Value);
        }
    }
}
