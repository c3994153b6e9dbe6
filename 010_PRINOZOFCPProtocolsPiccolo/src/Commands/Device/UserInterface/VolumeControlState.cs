/*
 * Immutable value holding a volume control's mute flag, index, current level and default level. It
 * is built either from a raw reply of at least four bytes or from explicit values, and both paths
 * reject non-volume control types.
 */
using System;
using PRINOZO.Common.Extensions.System;
using PRINOZO.FCP.Protocols.Piccolo.Factories.Device.UserInterface;

namespace PRINOZO.FCP.Protocols.Piccolo.Commands.Device.UserInterface
{
    /// <summary>
    /// As a struct, default(VolumeControlState) skips both constructors, leaving every property at
    /// its zero value.
    /// </summary>
    public struct VolumeControlState
    {
        /// <summary>
        /// Only bit 0 of the first byte marks mute; the other bits of that byte are ignored.
        /// </summary>
        private const int MutedMask = 1;

        public VolumeControlState(UserInterfaceControl volumeControlType, byte[] bytes)
        {
            bytes.ThrowIfNull(nameof(bytes));

            if (!volumeControlType.IsVolumeControl())
            {
                throw new ArgumentException("This method only applies to cases where the UserInterfaceControl is a volume control type.", nameof(volumeControlType));
            }

            // At least four bytes are required, and any past index 3 are ignored. Example: {0x03,
            // 2, 10, 8} gives muted, index 2, level 10 and default level 8.
            if (bytes.Length < 4)
            {
                throw new ArgumentOutOfRangeException(nameof(volumeControlType), bytes.Length, "The byte[] expects 4 bytes.");
            }

            VolumeControlType = volumeControlType;
            IsMuted = (bytes[0] & MutedMask) == 1;
            Index = Convert.ToInt32(bytes[1]);
            Level = Convert.ToInt32(bytes[2]);
            DefaultLevel = Convert.ToInt32(bytes[3]);
        }

        /// <summary>
        /// Values are stored as given, with no range checks; only the control type is validated.
        /// </summary>
        public VolumeControlState(UserInterfaceControl volumeControlType, int level, int defaultLevel, bool muted, int index)
        {
            if (!volumeControlType.IsVolumeControl())
            {
                throw new ArgumentException("This method only applies to cases where the UserInterfaceControl is a volume control type.", nameof(volumeControlType));
            }

            VolumeControlType = volumeControlType;
            Level = level;
            DefaultLevel = defaultLevel;
            IsMuted = muted;
            Index = index;
        }

        public bool IsMuted { get; }

        public int Level { get; }

        public int DefaultLevel { get; }

        public int Index { get; }

        public UserInterfaceControl VolumeControlType { get; }
    }
}
