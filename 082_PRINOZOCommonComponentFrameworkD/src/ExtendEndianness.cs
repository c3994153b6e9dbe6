/*
 * Resolves an Endianness value to a concrete byte order and flips it; ReverseEndianness resolves
 * through EffectiveEndianness first, so None becomes the host's byte order before it is swapped.
 */
using System;
using YAXLib;

namespace PRINOZO.Common.ComponentFramework.Data {

    public static class ExtendEndianness {
        public static Endianness EffectiveEndianness(this Endianness input, Endianness ifTarget = Endianness.TargetPlatform) {
            if (input == Endianness.None) {
                return BitConverter.IsLittleEndian ? Endianness.LittleEndian : Endianness.BigEndian;
            }

            // With the default ifTarget, TargetPlatform comes back unchanged, and
            // ReverseEndianness then rejects it.
            if (input == Endianness.TargetPlatform && ifTarget != Endianness.None) {
                return ifTarget;
            }

            return input;
        }

        public static Endianness ReverseEndianness(this Endianness input, Endianness ifTarget = Endianness.TargetPlatform) {
            input = input.EffectiveEndianness(ifTarget);
            if (input == Endianness.TargetPlatform) {
                throw new InvalidOperationException($"Unable to convert endianness from or to TargetPlatform. TargetPlatform endianness may vary.");
            }

            return input == Endianness.LittleEndian ? Endianness.BigEndian : Endianness.LittleEndian;
        }
    }
}
