/*
 * Enumerates phone streaming modes as string-named static instances on StringEnumerationBase: one
 * for off, one for transmitting and two receiver variants that differ by microphone state.
 */
using PRINOZO.Common.ComponentFramework.Data;

namespace PRINOZO.VirtualFitting.Features.AudioInput
{
    public class PhoneStreamingMode : StringEnumerationBase<PhoneStreamingMode>
    {
        public PhoneStreamingMode()
        {}
        public PhoneStreamingMode(string mode) : base(mode) { }

        public static PhoneStreamingMode Off { get; } = new PhoneStreamingMode("Off");
        public static PhoneStreamingMode Transmitter { get; } = new PhoneStreamingMode("Transmitter");
        /// <summary>
        /// The microphone state is part of the value itself, so changing it means switching to the
        /// other receiver instance.
        /// </summary>
        public static PhoneStreamingMode ReceiverMicrophoneOn { get; } = new PhoneStreamingMode("ReceiverMicrophoneOn");
        public static PhoneStreamingMode ReceiverMicrophoneOff { get; } = new PhoneStreamingMode("ReceiverMicrophoneOff");
    }
}
