/*
 * Answers two yes/no questions about one gesture adjustment: whether any of its enabled positions
 * converts to a given function type, and whether its ear-to-ear Position flag is on. A missing
 * ear-to-ear adjustment reads as off.
 */
using System.Linq;
using PRINOZO.VirtualFitting.Features.Framework.Adjustments;
using PRINOZO.VirtualFitting.Features.Framework.PositionMaps;

namespace PRINOZO.VirtualFitting.Features.UserControls
{
    public static class GestureAdjustmentExtensions
    {
        public static bool Supports(this IGestureAdjustment gestureAdjustment, UserControlFunctionType userControlFunctionType)
        {
            return gestureAdjustment.PositionMap.GetEnabledPositions().Any(function => function.ToUserControlFunctionType() == userControlFunctionType);
        }

        public static bool IsEarToEarSet(this IGestureAdjustment gestureAdjustment)
        {
            return gestureAdjustment.EarToEarAdjustment?.Position ?? false;
        }
    }
}
