/*
 * Decodes and encodes one 12-byte frame of six signed fixed-point readings: three accelerometer
 * axes, then three gyroscope axes, at two bytes each from offsets 0 to 10. The constructor runs
 * FromBytes on its segment, stores the six values and range-checks them, and keeps the segment
 * itself so GetBytes returns the bytes as received. ToBytes writes the same layout using the same
 * bounds and the same two trailing integer arguments per axis as FromBytes, so the two must be
 * changed together. ArrayFromBytes cuts a longer buffer into consecutive 12-byte frames, each
 * built through the constructor.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using PRINOZO.Common.Logging;
using PRINOZO.FCP.Protocols.Piccolo.Commands;
using PRINOZO.FCP.Protocols.Piccolo.Commands.Implementations;

namespace PRINOZO.FCP.Protocols.Piccolo.Generated
{
    [SuppressMessage("Microsoft.StyleCop.CSharp.ReadabilityRules", "SA1118:ParameterMustNotSpanMultipleLines", Justification = "Reviewed. Suppression is OK here.")]
    [SuppressMessage("ReSharper", "RedundantUnnamedMemberInTupleCreation", Justification = "Reviewed. Suppression is OK here.")]
    internal class ImuAccelerometerAndGyroscope26HzStreamV1NotificationFrame : IImuAccelerometerAndGyroscope26HzStreamV1NotificationFrame
    {
        /// <summary>
        /// The segment handed to the constructor; an ArraySegment refers to the caller's array
        /// rather than a copy, so later writes to that array show through GetBytes.
        /// </summary>
        private readonly ArraySegment<byte> _rawBytes;

        public ImuAccelerometerAndGyroscope26HzStreamV1NotificationFrame(ArraySegment<byte> rawBytes)
        {
            // Decoding comes first so the six values exist before the bounds checks below, which
            // repeat the ranges FromBytes was given.
            var (accelerometerX, accelerometerY, accelerometerZ, gyroscopeX, gyroscopeY, gyroscopeZ) = FromBytes(rawBytes);

            this._rawBytes = rawBytes;
            AccelerometerX = accelerometerX;
            AccelerometerY = accelerometerY;
            AccelerometerZ = accelerometerZ;
            GyroscopeX = gyroscopeX;
            GyroscopeY = gyroscopeY;
            GyroscopeZ = gyroscopeZ;
            // The accelerometer range is −16 up to 16 − 1/2048 = 15.99951171875, one step of 2^-11
            // below 16, which matches the 11 passed as the last fixed-point argument for these
            // axes.
            Common.Extensions.System.DoubleExtensions.ThrowIfOutOfBounds(AccelerometerX, "AccelerometerX", -16, 15.99951171875);
            Common.Extensions.System.DoubleExtensions.ThrowIfOutOfBounds(AccelerometerY, "AccelerometerY", -16, 15.99951171875);
            Common.Extensions.System.DoubleExtensions.ThrowIfOutOfBounds(AccelerometerZ, "AccelerometerZ", -16, 15.99951171875);
            // The gyroscope range is −512 up to 512 − 1/64 = 511.984375, one step of 2^-6 below
            // 512, which matches the 6 passed for these axes.
            Common.Extensions.System.DoubleExtensions.ThrowIfOutOfBounds(GyroscopeX, "GyroscopeX", -512, 511.984375);
            Common.Extensions.System.DoubleExtensions.ThrowIfOutOfBounds(GyroscopeY, "GyroscopeY", -512, 511.984375);
            Common.Extensions.System.DoubleExtensions.ThrowIfOutOfBounds(GyroscopeZ, "GyroscopeZ", -512, 511.984375);
        }

        public double AccelerometerX { get; }

        public double AccelerometerY { get; }

        public double AccelerometerZ { get; }

        public double GyroscopeX { get; }

        public double GyroscopeY { get; }

        public double GyroscopeZ { get; }

        /// <summary>
        /// Appends the six axes in the same order and with the same parameters FromBytes uses to
        /// read them, so a round trip lands each value at offsets 0, 2, 4, 6, 8 and 10.
        /// </summary>
        public static IReadOnlyList<byte> ToBytes(double accelerometerX, double accelerometerY, double accelerometerZ, double gyroscopeX, double gyroscopeY, double gyroscopeZ)
        {
            var bytes = new List<byte>();

            bytes.AddRange(accelerometerX.ToFixedPointBytes(-16, 15.99951171875, true, 4, 11));
            bytes.AddRange(accelerometerY.ToFixedPointBytes(-16, 15.99951171875, true, 4, 11));
            bytes.AddRange(accelerometerZ.ToFixedPointBytes(-16, 15.99951171875, true, 4, 11));
            bytes.AddRange(gyroscopeX.ToFixedPointBytes(-512, 511.984375, true, 9, 6));
            bytes.AddRange(gyroscopeY.ToFixedPointBytes(-512, 511.984375, true, 9, 6));
            bytes.AddRange(gyroscopeZ.ToFixedPointBytes(-512, 511.984375, true, 9, 6));

            // Pads with zero bytes up to the 12-byte frame size if the encoded axes came out
            // shorter; longer output is left as it is.
            if (bytes.Count < 12)
            {
                bytes.AddRange(new byte[12 - bytes.Count]);
            }

            return bytes;
        }

        /// <summary>
        /// Reads each axis at a fixed offset from the segment's start, so the segment must hold at
        /// least 12 bytes.
        /// </summary>
        public static (double AccelerometerX, double AccelerometerY, double AccelerometerZ, double GyroscopeX, double GyroscopeY, double GyroscopeZ) FromBytes(ArraySegment<byte> bytes)
        {
            double accelerometerX = bytes.GetDoubleFromFixedPointBytes(0, -16, 15.99951171875, true, 4, 11);
            double accelerometerY = bytes.GetDoubleFromFixedPointBytes(2, -16, 15.99951171875, true, 4, 11);
            double accelerometerZ = bytes.GetDoubleFromFixedPointBytes(4, -16, 15.99951171875, true, 4, 11);
            double gyroscopeX = bytes.GetDoubleFromFixedPointBytes(6, -512, 511.984375, true, 9, 6);
            double gyroscopeY = bytes.GetDoubleFromFixedPointBytes(8, -512, 511.984375, true, 9, 6);
            double gyroscopeZ = bytes.GetDoubleFromFixedPointBytes(10, -512, 511.984375, true, 9, 6);

            return (accelerometerX, accelerometerY, accelerometerZ, gyroscopeX, gyroscopeY, gyroscopeZ);
        }

        /// <summary>
        /// Example: 30 bytes give an array of 30 / 12 = 2 frames, taken from offsets 0 and 12, and
        /// the last 6 bytes are dropped.
        /// </summary>
        public static IImuAccelerometerAndGyroscope26HzStreamV1NotificationFrame[] ArrayFromBytes(ArraySegment<byte> bytes)
        {
            var deserializedArray = new ImuAccelerometerAndGyroscope26HzStreamV1NotificationFrame[bytes.Count / 12];

            var arrayIndex = 0;
            for (var offset = 0; offset < bytes.Count; offset += 12)
            {
                // Stops at a tail shorter than a frame, so the array sized by integer division is
                // filled exactly.
                if ((bytes.Count - offset) < 12)
                {
                    break; // Trailing excess characters of < 12 send length are invalid / unusable.
                }

                // Each frame is a new segment over the same underlying array, offset from the
                // input segment's start, so no bytes are copied.
                deserializedArray[arrayIndex++] = new ImuAccelerometerAndGyroscope26HzStreamV1NotificationFrame(new ArraySegment<byte>(bytes.Array, bytes.Offset + offset, 12));
            }

            IImuAccelerometerAndGyroscope26HzStreamV1NotificationFrame[] results = deserializedArray;
            return results;
        }

        /// <summary>
        /// Equality compares the six decoded values, not the raw bytes.
        /// </summary>
        public override bool Equals(object obj)
        {
            if (ReferenceEquals(this, obj))
            {
                return true;
            }

            if (!(obj is ImuAccelerometerAndGyroscope26HzStreamV1NotificationFrame other))
            {
                return false;
            }

            return object.Equals(AccelerometerX, other.AccelerometerX)
                 && object.Equals(AccelerometerY, other.AccelerometerY)
                 && object.Equals(AccelerometerZ, other.AccelerometerZ)
                 && object.Equals(GyroscopeX, other.GyroscopeX)
                 && object.Equals(GyroscopeY, other.GyroscopeY)
                 && object.Equals(GyroscopeZ, other.GyroscopeZ);
        }

        /// <summary>
        /// Hashes the same six values that Equals compares, so equal frames get equal hash codes.
        /// </summary>
        public override int GetHashCode()
        {
            return 0
                 ^ (AccelerometerX.GetHashCode() * 397)
                 ^ (AccelerometerY.GetHashCode() * 397)
                 ^ (AccelerometerZ.GetHashCode() * 397)
                 ^ (GyroscopeX.GetHashCode() * 397)
                 ^ (GyroscopeY.GetHashCode() * 397)
                 ^ (GyroscopeZ.GetHashCode() * 397);
        }

        public override string ToString()
        {
            var sb = new System.Text.StringBuilder("ImuAccelerometerAndGyroscope26HzStreamV1NotificationFrame(");
            sb.Append(string.Format("{0}: {1}", nameof(AccelerometerX), AccelerometerX));
            sb.Append(string.Format(", {0}: {1}", nameof(AccelerometerY), AccelerometerY));
            sb.Append(string.Format(", {0}: {1}", nameof(AccelerometerZ), AccelerometerZ));
            sb.Append(string.Format(", {0}: {1}", nameof(GyroscopeX), GyroscopeX));
            sb.Append(string.Format(", {0}: {1}", nameof(GyroscopeY), GyroscopeY));
            sb.Append(string.Format(", {0}: {1}", nameof(GyroscopeZ), GyroscopeZ));
            sb.Append(")");
            return sb.ToString();
        }

        /// <summary>
        /// Returns the stored segment as received, not a re-encoding of the properties.
        /// </summary>
        public IReadOnlyList<byte> GetBytes()
        {
            return this._rawBytes;
        }
    }
}
