/*
 * Decodes, packs and batch-splits periodic battery usage log records in a 10-byte layout where
 * state of charge follows level at byte 3, so BLE, NFMI and power sit one byte later than in the
 * V2a frame and the record type moves to byte 9. As there, the constructor calls FromBytes, stores
 * the tuple in read-only properties and then range-checks them, and ArrayFromBytes pads shorter
 * records to 10 bytes before construction. ToBytes writes the layout FromBytes reads.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using PRINOZO.Common.Extensions.System;

namespace PRINOZO.FCP.Protocols.Piccolo.Generated
{
    internal class AfsReadBatteryUsageLogV1PeriodicV3Frame : IAfsReadBatteryUsageLogV1PeriodicV3Frame, IAfsReadBatteryUsageLogV1PeriodicBaseFrame, IAfsReadBatteryUsageLogV1BaseFrame, IAfsReadBatteryUsageLogV1Frame
    {
        /// <summary>
        /// Holds the decoded segment itself, with no copy; GetBytes hands it back, so it reflects
        /// later writes to a shared caller array.
        /// </summary>
        private readonly ArraySegment<byte> _rawBytes;

        /// <summary>
        /// Unpack an instance of the <see cref="IAfsReadBatteryUsageLogV1PeriodicV3Frame"/> record
        /// using the supplied byte array.
        /// </summary>
        /// <param name="rawBytes">Array of bytes received from the Piccolo hearing aid.</param>
        public AfsReadBatteryUsageLogV1PeriodicV3Frame(ArraySegment<byte> rawBytes)
        {
            // A nonzero record type at byte 9 makes FromBytes throw
            // PiccoloProtocolCommandException here, before any property or the raw segment is
            // stored.
            var unpackedData = FromBytes(rawBytes);
            _rawBytes = rawBytes;

            Voltage = unpackedData.Voltage;
            Level = unpackedData.Level;
            StateOfCharge = unpackedData.StateOfCharge;
            BleStreaming = unpackedData.BleStreaming;
            NfmiStreaming = unpackedData.NfmiStreaming;
            AudioOutputPower = unpackedData.AudioOutputPower;
            BootCount = unpackedData.BootCount;
            // Level, StateOfCharge, BleStreaming and NfmiStreaming are 7-bit reads that can reach
            // 127, so a state of charge byte of 0x70 decodes to 112 and falls outside its 0 to 100
            // bounds, while BootCount, masked to 4 bits, always fits 0 to 15.
            Voltage.ThrowIfOutOfBounds("Voltage", (ushort)0, (ushort)65535);
            Level.ThrowIfOutOfBounds("Level", (byte)0, (byte)100);
            StateOfCharge.ThrowIfOutOfBounds("StateOfCharge", (byte)0, (byte)100);
            BleStreaming.ThrowIfOutOfBounds("BleStreaming", (byte)0, (byte)100);
            NfmiStreaming.ThrowIfOutOfBounds("NfmiStreaming", (byte)0, (byte)100);
            // Power is held to 0 to 48, the same span given to the fixed-point codec on both the
            // pack and unpack side.
            AudioOutputPower.ThrowIfOutOfBounds("AudioOutputPower", 0d, 48d);
            BootCount.ThrowIfOutOfBounds("BootCount", (byte)0, (byte)15);
        }

        public ushort Voltage { get; }
        
        public byte Level { get; }

        public byte StateOfCharge { get; }

        public byte BleStreaming { get; }
        
        public byte NfmiStreaming { get; }
        
        public double AudioOutputPower { get; }
        
        public byte BootCount { get; }
        
        public BatteryLogRecordTypes RecordType { get; }

        #region Protocol Version 2 and above

        /// <summary>
        /// Every frame of this layout carries state of charge, so this always returns true with the
        /// stored value.
        /// </summary>
        public bool TryGetStateOfCharge(out byte value)
        {
            value = StateOfCharge;
            return true;
        }

        #endregion
        /// <summary>
        /// Pack the fields of the this frame type to an array of bytes.
        /// </summary>
        public static IReadOnlyList<byte> ToBytes(ushort voltage, byte level, byte stateOfCharge, byte bleStreaming, byte nfmiStreaming, double audioOutputPower, byte bootCount)
        {
            // Byte order here must match FromBytes: voltage at 0 to 1, level at 2, state of charge
            // at 3, BLE at 4, NFMI at 5, power at 6, a zero byte at 7, boot count at 8, then a
            // zero byte at 9, where FromBytes reads record type 0.
            var bytes = new List<byte>();
            bytes.AddRange(voltage.ToBigEndianBytes(2));
            bytes.Add(level);
            bytes.Add(stateOfCharge);
            bytes.Add(bleStreaming);
            bytes.Add(nfmiStreaming);
            // Audio output power is written as a 1-byte fixed-point value over 0 to 48. The last
            // two arguments are the same as in FromBytes, so a value packed here decodes back the
            // same way.
            bytes.AddRange(audioOutputPower.ToFixedPointBytes(0, 48, false, 6, 2));
            bytes.Add(0);
            bytes.Add(bootCount);
            bytes.AddRange(0.ToBigEndianBytes(1));
            // The result is padded with zeros to 10 bytes. With ten bytes written above, this
            // padding never runs.
            if (bytes.Count < 10)
            {
                bytes.AddRange(new byte[10 - bytes.Count]);
            }
            return bytes;
        }

        /// <summary>
        /// Unpack the fields of this frame type from a supplied array of bytes.
        /// </summary>
        public static (ushort Voltage, byte Level, byte StateOfCharge, byte BleStreaming, byte NfmiStreaming, double AudioOutputPower, byte BootCount) FromBytes(ArraySegment<byte> bytes)
        {
            // --- Field: voltage (2 bytes starting at 0) ---
            var voltage = bytes.Count < 2 ? new ushort() : bytes.GetUInt16(0, true);

            // --- Field: level (1 bytes starting at 2) ---
            var level = bytes.Count < 3 ? new byte() :  (byte)(bytes.Array[bytes.Offset + 2] & 0x7f);

            // --- Field: stateOfCharge (1 bytes starting at 3) ---
            var stateOfCharge = bytes.Count < 4 ? new byte() :  (byte)(bytes.Array[bytes.Offset + 3] & 0x7f);

            // --- Field: bleStreaming (1 bytes starting at 4) ---
            var bleStreaming = bytes.Count < 5 ? new byte() :  (byte)(bytes.Array[bytes.Offset + 4] & 0x7f);

            // --- Field: nfmiStreaming (1 bytes starting at 5) ---
            var nfmiStreaming = bytes.Count < 6 ? new byte() :  (byte)(bytes.Array[bytes.Offset + 5] & 0x7f);

            // --- Field: audioOutputPower (2 bytes starting at 6) ---
            var audioOutputPower = bytes.Count < 7 ? new double() : bytes.GetDoubleFromFixedPointBytes(6, 0, 48, false, 6, 2);

            // --- Field: bootCount (1 bytes starting at 8 bits 0:3 ---
            var bootCount = bytes.Count < 9 ? new byte() :  (byte)(bytes.Array[bytes.Offset + 8] & 0x0f);

            // --- Field: recordType (1 bytes starting at 9 bits 6:7 ---
            var recordType = (byte)(((bytes.Array[bytes.Offset + 9] & 0xc0) >> 6));
            // The top two bits of byte 9 must be 0 for a periodic record; byte 9 is read without a
            // length check, so the segment has to span 10 bytes, which ArrayFromBytes ensures by
            // padding. A 9-byte record, padded, reads 0 here and passes.
            if (recordType != 0)
            {
                throw new PiccoloProtocolCommandException("Unexpected recordType value");
            }

            // Power is decoded from byte 6 with the same fixed-point parameters ToBytes uses, and
            // boot count keeps only the low 4 bits of byte 8, so a raw 0xF3 gives 3.
            return (voltage, level, stateOfCharge, bleStreaming, nfmiStreaming, audioOutputPower, bootCount);
        }

        /// <summary>
        /// Turns a buffer of back-to-back records into V3 frames, one per whole numBytesPerFrame
        /// block; 30 bytes at 10 each give three frames sliced from the caller's array.
        /// </summary>
        public static IAfsReadBatteryUsageLogV1PeriodicV3Frame[] ArrayFromBytes(ArraySegment<byte> bytes, ushort numBytesPerFrame)
        {
            // The slot count uses integer division and matches the loop, which leaves on the break
            // below at any trailing partial record; a zero record size throws
            // DivideByZeroException.
            var unpackedFrames = new AfsReadBatteryUsageLogV1PeriodicV3Frame[bytes.Count/numBytesPerFrame];
            var ii = 0;
            for (var offset = 0; offset < bytes.Count; offset += numBytesPerFrame)
            {
                if (bytes.Count - offset < numBytesPerFrame)
                {
                    break;
                }
                ArraySegment<byte> frameBytes;
                if (numBytesPerFrame < 10)
                {
                    // Version of the protocol being unpacked has fewer bytes than the max, so pack into the max length
                    var fixedFrameBytes = new byte[10];
                    // The zeroed 10-byte buffer receives just this record, so any field past
                    // numBytesPerFrame decodes as 0 and the frame owns its own copy.
                    Array.Copy(bytes.Array, bytes.Offset + offset, fixedFrameBytes, 0, numBytesPerFrame);
                    frameBytes = new ArraySegment<byte>(fixedFrameBytes);
                }
                else
                {
                    // No copy is made for full-length records; the frame's segment points into the
                    // caller's array at this offset.
                    frameBytes = new ArraySegment<byte>(bytes.Array, bytes.Offset + offset, numBytesPerFrame);
                }
                unpackedFrames[ii++] = new AfsReadBatteryUsageLogV1PeriodicV3Frame(frameBytes);
            }
            return unpackedFrames;
        }

        /// <summary>
        /// The type check uses this exact class, so a V2a frame is never equal to a V3 frame even
        /// with matching values; fields are then compared one by one through Equals(object,
        /// object).
        /// </summary>
        public override bool Equals(object obj)
        {
            if (ReferenceEquals(this, obj))
            {
                return true;
            }
            var other = obj as AfsReadBatteryUsageLogV1PeriodicV3Frame;
            if (other == null) return false;
            return
              Equals(Voltage, other.Voltage) &&
              Equals(Level, other.Level) &&
              Equals(StateOfCharge, other.StateOfCharge) &&
              Equals(BleStreaming, other.BleStreaming) &&
              Equals(NfmiStreaming, other.NfmiStreaming) &&
              Equals(AudioOutputPower, other.AudioOutputPower) &&
              Equals(BootCount, other.BootCount) &&
              Equals(RecordType, other.RecordType);
        }

        /// <summary>
        /// XOR with a common multiplier makes the hash independent of field order, and since it
        /// uses the same fields as Equals, equal frames hash alike.
        /// </summary>
        public override int GetHashCode()
        {
            unchecked
            {
                var hashCode = 0;
                hashCode = hashCode ^ Voltage.GetHashCode()*397;
                hashCode = hashCode ^ Level.GetHashCode()*397;
                hashCode = hashCode ^ StateOfCharge.GetHashCode()*397;
                hashCode = hashCode ^ BleStreaming.GetHashCode()*397;
                hashCode = hashCode ^ NfmiStreaming.GetHashCode()*397;
                hashCode = hashCode ^ AudioOutputPower.GetHashCode()*397;
                hashCode = hashCode ^ BootCount.GetHashCode()*397;
                hashCode = hashCode ^ RecordType.GetHashCode()*397;
                return hashCode;
            }
        }

        /// <summary>
        /// Lists every property in declaration order; numeric values follow the current culture
        /// because no format provider is passed.
        /// </summary>
        public override string ToString()
        {
            var sb = new StringBuilder("AfsReadBatteryUsageLogV1PeriodicV3Frame(");
            sb.Append(string.Format("Voltage: {0}", Voltage));
            sb.Append(string.Format(", Level: {0}", Level));
            sb.Append(string.Format(", StateOfCharge: {0}", StateOfCharge));
            sb.Append(string.Format(", BleStreaming: {0}", BleStreaming));
            sb.Append(string.Format(", NfmiStreaming: {0}", NfmiStreaming));
            sb.Append(string.Format(", AudioOutputPower: {0}", AudioOutputPower));
            sb.Append(string.Format(", BootCount: {0}", BootCount));
            sb.Append(string.Format(", RecordType: {0}", RecordType));
            sb.Append(")");
            return sb.ToString();
        }

        /// <summary>
        /// The ArraySegment is returned through its IReadOnlyList interface; for padded records
        /// this is 10 bytes long, not the original record length.
        /// </summary>
        public IReadOnlyList<byte> GetBytes() => _rawBytes;

        #region Version Enumeration
        
        /// <summary>
        /// AsPeriodicV3Frame and AsPeriodicBaseFrame return this and all the other As methods
        /// return null, so a non-null AsPeriodicV3Frame result identifies this layout without a
        /// type test.
        /// </summary>
        public IAfsReadBatteryUsageLogV1PeriodicV3Frame AsPeriodicV3Frame() => this;
        
        public IAfsReadBatteryUsageLogV1DefaultFrame AsDefaultFrame() => null;

        public IAfsReadBatteryUsageLogV1PeriodicFrame AsPeriodicFrame() => null;

        public IAfsReadBatteryUsageLogV1PeriodicV2aFrame AsPeriodicV2aFrame() => null;

        public IAfsReadBatteryUsageLogV1PeriodicV4Frame AsPeriodicV4Frame() => null;

        public IAfsReadBatteryUsageLogV1PeriodicV4aFrame AsPeriodicV4aFrame() => null;

        public IAfsReadBatteryUsageLogV1ShutdownFrame AsShutdownFrame() => null;

        public IAfsReadBatteryUsageLogV1ShutdownV2aFrame AsShutdownV2aFrame() => null;

        public IAfsReadBatteryUsageLogV1ShutdownV3Frame AsShutdownV3Frame() => null;

        public IAfsReadBatteryUsageLogV1ShutdownV4Frame AsShutdownV4Frame() => null;

        public IAfsReadBatteryUsageLogV1ShutdownV4aFrame AsShutdownV4aFrame() => null;

        public IAfsReadBatteryUsageLogV1StartupFrame AsStartupFrame() => null;

        public IAfsReadBatteryUsageLogV1StartupV2aFrame AsStartupV2aFrame() => null;

        public IAfsReadBatteryUsageLogV1StartupV3Frame AsStartupV3Frame() => null;

        public IAfsReadBatteryUsageLogV1StartupV4Frame AsStartupV4Frame() => null;

        public IAfsReadBatteryUsageLogV1StartupV4aFrame AsStartupV4aFrame() => null;

        public IAfsReadBatteryUsageLogV1TimestampFrame AsTimestampFrame() => null;

        public IAfsReadBatteryUsageLogV1PeriodicBaseFrame AsPeriodicBaseFrame() => this;

        public IAfsReadBatteryUsageLogV1DefaultBaseFrame AsDefaultBaseFrame() => null;

        public IAfsReadBatteryUsageLogV1ShutdownBaseFrame AsShutdownBaseFrame() => null;

        public IAfsReadBatteryUsageLogV1StartupBaseFrame AsStartupBaseFrame() => null;

        public IAfsReadBatteryUsageLogV1TimestampBaseFrame AsTimestampBaseFrame() => null;

        #endregion

    }
    
}
