using System;

namespace PRINOZO.VirtualFitting.Features.UserControls
{
    public static class UserControlGestureExtensions
    {
        /// <summary>
        /// The string key of the gesture's label, such as "UserControl_GestureTap".
        /// </summary>
        public static string StringKey(this UserControlGesture gesture) => "UserControl_" + (string)gesture;

        /// <summary>
        /// Whether the gesture is the copy for the transmitter of a CROS receiver (its name ends with "Transmitter").
        /// </summary>
        public static bool IsTransmitterSpecificGesture(this UserControlGesture gesture) =>
            ((string)gesture).EndsWith("Transmitter", StringComparison.Ordinal);

        /// <summary>
        /// Whether the gesture is the extended press, of the aid or of the transmitter of a CROS receiver.
        /// </summary>
        public static bool IsExtendedPress(this UserControlGesture gesture) =>
            ((string)gesture).StartsWith("GestureExtendedPress", StringComparison.Ordinal);
    }
}
