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

        /// <summary>
        /// Whether the gesture is the short press, of the aid or of the transmitter of a CROS receiver.
        /// </summary>
        public static bool IsShortPress(this UserControlGesture gesture) =>
            ((string)gesture).StartsWith("GestureShortPress", StringComparison.Ordinal);

        /// <summary>
        /// Whether two gestures are the same gesture, the aid's and its transmitter copy counting as one.
        /// </summary>
        public static bool IsGestureSimilar(this UserControlGesture gesture, UserControlGesture other) =>
            WithoutTransmitter(gesture) == WithoutTransmitter(other);

        private static string WithoutTransmitter(UserControlGesture gesture) =>
            gesture.IsTransmitterSpecificGesture() ? ((string)gesture).Substring(0, ((string)gesture).Length - "Transmitter".Length) : (string)gesture;
    }
}
