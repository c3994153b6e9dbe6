/*
 * Declares a factory contract for a command reading the state of one UserInterfaceControl as raw
 * bytes, plus the 16-bit enum naming those controls.
 */
using System;
using PRINOZO.FCP.Protocols.Piccolo.Commands;

namespace PRINOZO.FCP.Protocols.Piccolo.Factories.Device.UserInterface
{
    [Obsolete("Use myPiccoloProtocol.Services.Programming.Device.UserInterface.GetControlStateV1 instead.")]
    public interface IUserInterfaceReadControlStateCommandFactory : IHasCommandCode, IHasCapabilityBit
    {
        IPiccoloCommand<byte[]> CreateCommand(UserInterfaceControl controlObjectId);
    }
    public enum UserInterfaceControl : ushort
    {
        /// <summary>
        /// Values are implicit, MemoryControl 0 through TinnitusVolume 2, and value 3 is skipped.
        /// </summary>
        MemoryControl,
        MicrophoneVolume,
        TinnitusVolume,
        /// <summary>
        /// Counting resumes from 4, so Balance is 5 and WindReductionControl 18; inserting a member
        /// shifts every value after it.
        /// </summary>
        AccessoryStreamingVolume = 4,
        Balance,
        StreamingControl,
        PowerControl,
        SelfCheckControl,
        PvaControl,
        GassVolume,
        AdaptiveTuningControl,

        EqualizerBassControl,
        EqualizerMiddleControl,
        EqualizerTrebleControl,
        AshaStreamingVolume,
        LeaStreamingVolume,
        NoiseReductionControl,
        WindReductionControl,
    }
}
