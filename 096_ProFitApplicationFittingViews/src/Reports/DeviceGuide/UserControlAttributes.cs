/*
 * Describes a user control by side, function and gesture, and compares two such descriptions while
 * ignoring the side.
 */
using PRINOZO.Common.ComponentFramework.Data;
using PRINOZO.VirtualFitting.Features.UserControls;
using ProFit.Framework.Components;

namespace ProFit.Application.FittingViews.Reports.DeviceGuide
{
    public struct UserControlAttributes
    {
        public FittingSide Side;
        public UserControlFunction Function;
        public UserControlGesture Gesture;

        public bool AreGesturesEquivalent(UserControlAttributes other)
        {
            // Since && binds tighter than ||, the functions match when they are equal or both
            // sprinklers, and the gestures match when they are similar or both rotate.
            return (other.Function.Equals(Function) || Function.IsSprinkler() && other.Function.IsSprinkler()) &&
                   (other.Gesture.IsGestureSimilar(Gesture) || (StringEnumerationBase)Gesture == UserControlGesture.GestureRotate && (StringEnumerationBase)other.Gesture == UserControlGesture.GestureRotate);
        }
    }
}
