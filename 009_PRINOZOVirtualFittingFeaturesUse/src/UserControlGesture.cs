using PRINOZO.Common.ComponentFramework.Data;

namespace PRINOZO.VirtualFitting.Features.UserControls
{
    /// <summary>
    /// A string enumeration of the gestures of a user control; the name is the key of the gesture's position map,
    /// a transmitter gesture of a CROS receiver carries the suffix "Transmitter".
    /// </summary>
    public class UserControlGesture : StringEnumerationBase<UserControlGesture>
    {
        public UserControlGesture(string gesture) : base(gesture)
        {
        }

        public UserControlGesture() { }

        public static UserControlGesture GestureShortPress { get; } = new UserControlGesture("GestureShortPress");

        public static UserControlGesture GestureExtendedPress { get; } = new UserControlGesture("GestureExtendedPress");

        public static UserControlGesture GestureLongPress { get; } = new UserControlGesture("GestureLongPress");

        public static UserControlGesture GestureRotate { get; } = new UserControlGesture("GestureRotate");

        public static UserControlGesture GestureTap { get; } = new UserControlGesture("GestureTap");

        public static UserControlGesture GestureShortPressTransmitter { get; } = new UserControlGesture("GestureShortPressTransmitter");

        public static UserControlGesture GestureExtendedPressTransmitter { get; } = new UserControlGesture("GestureExtendedPressTransmitter");

        public static UserControlGesture GestureTapTransmitter { get; } = new UserControlGesture("GestureTapTransmitter");
    }
}
