/*
 * Decodes and encodes the two-byte frames that each carry one SpO2 reading. Byte 0 is the
 * saturation value as a plain unsigned byte. Bits 0 to 3 of byte 1 hold the low signal quality,
 * excessive motion, immature and low reading flags, in that order. ArrayFromBytes splits a frames
 * area into two-byte segments and builds one frame from each through the constructor, which parses
 * with FromBytes. ToBytes writes the same layout back and leaves bits 4 to 7 of the flag byte
 * zero.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using PRINOZO.Common.Extensions.System;

// ReSharper disable once CheckNamespace
namespace PRINOZO.FCP.Protocols.Piccolo.Generated
{
    // configuration-no: v1.3.2
    // ProtocolConfigMessage: MmsPeriodicSpO2ModalityV1Frame 
    // StatusMessage: PeriodicSpO2ModalityV1Frame 
    internal class MmsPeriodicSpO2ModalityV1Frame : IMmsPeriodicSpO2ModalityV1Frame
    {
        /// <summary>
        /// The two bytes this frame was parsed from; GetBytes returns them as they stand, sharing
        /// the caller's array.
        /// </summary>
        private readonly ArraySegment<byte> _rawBytes;

        // SpO2 - Saturation value [%]
        public byte Spo2 { get; }

        // SpO2 - low signal quality
        public bool LowSignalQuality { get; }

        // SpO2 - excessive motion
        public bool ExcessiveMotion { get; }

        // SpO2 - immature measurement
        public bool Immature { get; }

        // SpO2 - too low reading
        public bool LowReading { get; }

        public MmsPeriodicSpO2ModalityV1Frame(ArraySegment<byte> rawBytes)
        {
            // Parsing reads fixed positions only, so the segment must start at the frame's first
            // byte and hold at least two bytes.
            var data = FromBytes(rawBytes);
            _rawBytes = rawBytes;

            Spo2 = data.Spo2;
            LowSignalQuality = data.LowSignalQuality;
            ExcessiveMotion = data.ExcessiveMotion;
            Immature = data.Immature;
            LowReading = data.LowReading;

            PiccoloProtocolExtensions.ThrowIfOutOfBounds(Spo2, nameof(Spo2), 0, 255);
        }

        public static IReadOnlyList<byte> ToBytes(byte spo2, bool lowSignalQuality, bool excessiveMotion, bool immature, bool lowReading)
        {
            var result = new List<byte>();
            result.AddRange(spo2.ToBigEndianBytes(1));
            // Each flag sets one bit, matching the mask FromBytes tests for it, so ToBytes
            // followed by FromBytes gives back the same flags.
            byte byte2 = 0;
            if (lowSignalQuality)
                byte2 |= 1;
            if (excessiveMotion)
                byte2 |= 2;
            if (immature)
                byte2 |= 4;
            if (lowReading)
                byte2 |= 8;
            result.Add(byte2);
            // Padding
            if (result.Count < 2)
                result.AddRange(new byte[2 - result.Count]);

            return result;
        }

        /// <summary>
        /// Reads the byte at Offset and the one after it without checking the count; ArrayFromBytes
        /// always supplies exactly two. Example: bytes 0x62 0x05 give Spo2 98 with LowSignalQuality
        /// (bit 0) and Immature (bit 2) set. Bits 4 to 7 of the second byte are ignored.
        /// </summary>
        public static (byte Spo2, bool LowSignalQuality, bool ExcessiveMotion, bool Immature, bool LowReading) FromBytes(ArraySegment<byte> bytes)
        {
            byte spo2 = bytes.Array[bytes.Offset];
            bool lowSignalQuality = (bytes.Array[bytes.Offset + 1] & 1) != 0;
            bool excessiveMotion = (bytes.Array[bytes.Offset + 1] & 2) != 0;
            bool immature = (bytes.Array[bytes.Offset + 1] & 4) != 0;
            bool lowReading = (bytes.Array[bytes.Offset + 1] & 8) != 0;
            return (Spo2: spo2, LowSignalQuality: lowSignalQuality, ExcessiveMotion: excessiveMotion, Immature: immature, LowReading: lowReading);
        }

        public static IMmsPeriodicSpO2ModalityV1Frame[] ArrayFromBytes(ArraySegment<byte> bytes)
        {
            // One slot per whole pair; an odd trailing byte is dropped by the break below, so 7
            // bytes yield 3 frames, and an empty segment yields an empty array.
            var result = new MmsPeriodicSpO2ModalityV1Frame[bytes.Count / 2];
            int i = 0;
            for (int j = 0; j < bytes.Count; j += 2)
            {
                if ((bytes.Count - j) < 2)
                    break;
                result[i++] = new MmsPeriodicSpO2ModalityV1Frame(new ArraySegment<byte>(bytes.Array, bytes.Offset + j, 2));
            }

            return result;
        }

        #region IEquatable

        public override bool Equals(object obj)
        {
            if (ReferenceEquals(this, obj)) return true;

            if (!(obj is MmsPeriodicSpO2ModalityV1Frame other)) return false;

            // Only the decoded fields are compared, not the raw bytes, so two frames from
            // different buffers with the same contents are equal.
            return
                Equals(Spo2, other.Spo2) &&
                Equals(LowSignalQuality, other.LowSignalQuality) &&
                Equals(ExcessiveMotion, other.ExcessiveMotion) &&
                Equals(Immature, other.Immature) &&
                Equals(LowReading, other.LowReading);
        }

        public override int GetHashCode()
        {
            unchecked
            {
                var result = 0;
                // Each field hash times 397 is XORed in, so frames that are equal by Equals always
                // produce the same hash.
                result ^= Spo2.GetHashCode() * 397;
                result ^= LowSignalQuality.GetHashCode() * 397;
                result ^= ExcessiveMotion.GetHashCode() * 397;
                result ^= Immature.GetHashCode() * 397;
                result ^= LowReading.GetHashCode() * 397;

                return result;
            }
        }

        #endregion

        public override string ToString()
        {
            return $"{nameof(MmsPeriodicSpO2ModalityV1Frame)}({string.Format($"Spo2: {Spo2}, LowSignalQuality: {LowSignalQuality}, ExcessiveMotion: {ExcessiveMotion}, Immature: {Immature}, LowReading: {LowReading}")})";
        }

        public IReadOnlyList<byte> GetBytes() => _rawBytes;
    }
}
