/*
 * Fallback frame for a new-battery log record, used by the base response when the log version is
 * not 1.1. Only the first two bytes are decoded, as a 16-bit voltage. The whole record and the
 * version bytes are kept, so AsNewBatteryV1aFrame can later try to reread the same bytes as a V1a
 * frame. ArrayFromBytes cuts a buffer into equal-size frames of this type.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Text;
using PRINOZO.Common.Extensions.System;

namespace PRINOZO.FCP.Protocols.Piccolo.Generated {
    internal class AfsReadNewBatteryLogV1DefaultFrame : IAfsReadNewBatteryLogV1DefaultFrame {
        private readonly ArraySegment<byte> _rawBytes;
        /// <summary>
        /// The version bytes are kept only to gate the V1a conversion.
        /// </summary>
        private readonly byte _major;
        private readonly byte _minor;

        public AfsReadNewBatteryLogV1DefaultFrame(byte major, byte minor, ArraySegment<byte> rawBytes) {
            _major = major;
            _minor = minor;
            var decoded = FromBytes(rawBytes);
            // Holds the full record, including any bytes after the voltage.
            _rawBytes = rawBytes;


            Voltage = decoded;
            PiccoloProtocolExtensions.ThrowIfOutOfBounds(Voltage, nameof(Voltage), ushort.MinValue, ushort.MaxValue);
        }

        /// <summary>Battery Voltage</summary>
        public ushort Voltage { get; }

        public static IReadOnlyList<byte> ToBytes(ushort voltage) {
            var result = new List<byte>();

            result.AddRange(voltage.ToBigEndianBytes(2));

            // padding up to the minimum number of bytes
            if (result.Count < 2) {
                result.AddRange(new byte[2 - result.Count]);
            }

            return result;
        }

        public static ushort FromBytes(ArraySegment<byte> bytes) {
            // Records shorter than two bytes decode as voltage 0 instead of failing.
            var voltage = bytes.Count >= 2 ? bytes.GetUInt16(0, true) : default;
            return voltage;
        }

        public static IAfsReadNewBatteryLogV1DefaultFrame[] ArrayFromBytes(byte major, byte minor, ArraySegment<byte> bytes, ushort numBytesPerFrame) {
            // Sized by whole frames only: 10 bytes at 4 per frame give 2 frames, and the last 2
            // bytes are dropped by the break below. A frame size of 0 throws DivideByZeroException
            // here.
            var result = new AfsReadNewBatteryLogV1DefaultFrame[bytes.Count / numBytesPerFrame];
            var i = 0;

            for (var offset = 0; offset < bytes.Count; offset += numBytesPerFrame) {
                if ((bytes.Count - offset) < numBytesPerFrame) {
                    break; // not enough bytes left
                }

                ArraySegment<byte> bytesSegment;
                // Frames under two bytes are copied into a zero-filled 2-byte buffer so the
                // voltage read has both bytes; for example, the single byte 0x12 becomes 12 00.
                if (numBytesPerFrame < 2) {
                    var expandedBytes = new byte[2];
                    Array.Copy(bytes.Array, bytes.Offset + offset, expandedBytes, 0, numBytesPerFrame);
                    bytesSegment = new ArraySegment<byte>(expandedBytes);
                } else {
                    // Full-size frames are slices of the caller's array, not copies.
                    bytesSegment = new ArraySegment<byte>(bytes.Array, bytes.Offset + offset, numBytesPerFrame);
                }
                result[i++] = new AfsReadNewBatteryLogV1DefaultFrame(major, minor, bytesSegment);
            }

            return result;
        }


        /// <summary>
        /// Equality compares Voltage only; the version bytes and raw bytes are ignored.
        /// </summary>
        public override bool Equals(object obj) {
            if (ReferenceEquals(this, obj)) {
                return true;
            }
            var other = obj as AfsReadNewBatteryLogV1DefaultFrame;
            if (other == null) {
                return false;
            }
            var result = true;
            result &= Voltage.Equals(other.Voltage);
            return result;
        }

        /// <summary>
        /// The hash uses Voltage only, matching Equals.
        /// </summary>
        public override int GetHashCode() {
            unchecked {
                var hashCode = 0;
                hashCode = hashCode ^ (Voltage.GetHashCode() * 397);
                return hashCode;
            }
        }

        public override string ToString() {
            var result = new StringBuilder($"AfsReadNewBatteryLogV1DefaultFrame(");
            result.Append($"Voltage: {Voltage}");
            result.Append(")");
            return result.ToString();
        }

        public IReadOnlyList<byte> GetBytes() {
            return _rawBytes;
        }

        public IAfsReadNewBatteryLogV1DefaultFrame AsDefaultFrame() {
            return this;
        }

        /// <summary>
        /// Returns null for any version other than 1.1, and also when the V1a constructor throws on
        /// these bytes.
        /// </summary>
        public IAfsReadNewBatteryLogV1NewBatteryV1aFrame AsNewBatteryV1aFrame() {
            if (_major != 1 || _minor != 1) {
                return null;
            }
            try
            {
                return new AfsReadNewBatteryLogV1NewBatteryV1aFrame(_rawBytes);
            } catch (Exception) {
                return null;
            }
        }

        public IAfsReadNewBatteryLogV1DefaultBaseFrame AsDefaultBaseFrame() {
            return this;
        }

        /// <summary>
        /// This type never converts to the new-battery base frame.
        /// </summary>
        public IAfsReadNewBatteryLogV1NewBatteryBaseFrame AsNewBatteryBaseFrame() {
            return null;
        }
    }
}
