/*
 * Decodes and encodes one fixed-layout exception-log record of the bootloader double-exception
 * kind. ToBytes builds a 40-byte record from field values. FromBytes checks the group and code
 * words at the start of a segment, then reads the previous exception code, the boot-count flag,
 * the boot count and the exception count from fixed offsets. The constructor runs FromBytes and
 * keeps the segment for GetBytes. ArrayFromBytes cuts a buffer into equal-size slices and builds
 * one frame per slice, widening slices shorter than 40 bytes, while the As methods let a caller
 * holding the shared record interface pick out this kind without a cast.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using PRINOZO.Common.Extensions.System;
using Nito.AsyncEx;

namespace PRINOZO.FCP.Protocols.Piccolo.Generated
{
    /// <inheritdoc cref="IAfsReadExceptionLogV1BootloaderDoubleExceptionRecordFrame"/>
    /// <summary>
    /// Implements <see cref="IAfsReadExceptionLogV1BootloaderDoubleExceptionRecordFrame"/>
    /// </summary>
    internal class AfsReadExceptionLogV1BootloaderDoubleExceptionRecordFrame : IAfsReadExceptionLogV1BootloaderDoubleExceptionRecordFrame
    {
        /// <inheritdoc />
        public GeneralExceptionCodes ExceptionCode { get; } = GeneralExceptionCodes.BootloaderDoubleException;

        /// <summary>
        /// The segment handed to the constructor, returned unchanged by GetBytes. It is a view over
        /// the caller's array unless ArrayFromBytes made a padded copy, so later writes to that
        /// array show through GetBytes but not through the decoded properties, which are fixed at
        /// construction.
        /// </summary>
        private readonly ArraySegment<byte> _rawBytes;

        /// <summary>
        /// Initializes a new instance of the <see cref="AfsReadExceptionLogV1BootloaderDoubleExceptionRecordFrame"/> class.
        /// </summary>
        /// <param name="rawBytes"></param>
        public AfsReadExceptionLogV1BootloaderDoubleExceptionRecordFrame(ArraySegment<byte> rawBytes)
        {
            // Decoding happens before anything is stored. A segment whose group or code word does
            // not match makes FromBytes throw PiccoloProtocolCommandException, and no instance is
            // created. Fields past the end of a short segment come back as 0 or false instead of
            // failing.
            var (previousExceptionCode, bootCountValid, bootCount, exceptionCount) = FromBytes(rawBytes);

            this._rawBytes = rawBytes;

            this.PreviousExceptionCode = previousExceptionCode;
            this.BootCountValid = bootCountValid;
            this.BootCount = bootCount;
            this.ExceptionCount = exceptionCount;

            this.BootCount.ThrowIfOutOfBounds(nameof(this.BootCount), (byte) 0, (byte) 255);
            this.ExceptionCount.ThrowIfOutOfBounds(nameof(this.ExceptionCount), (byte) 0, (byte) 255);
        }

        /** custom methods **/

        /// <inheritdoc cref="IAfsReadExceptionLogV1BootloaderDoubleExceptionRecordFrame"/>
        public static ExceptionGroups ExceptionGroup { get; }

        /// <inheritdoc cref="IAfsReadExceptionLogV1DefaultRecordFrame"/>
        public GeneralExceptionCodes PreviousExceptionCode { get; }

        /// <inheritdoc cref="IAfsReadExceptionLogV1DefaultRecordFrame"/>
        public bool BootCountValid { get; }

        /// <inheritdoc cref="IAfsReadExceptionLogV1DefaultRecordFrame"/>
        public byte BootCount { get; }

        /// <inheritdoc cref="IAfsReadExceptionLogV1DefaultRecordFrame"/>
        public byte ExceptionCount { get; }
        

        /** File level generator custom methods **/

        /// <inheritdoc cref="IAfsReadExceptionLogV1BootloaderDoubleExceptionRecordFrame"/>
        public static IReadOnlyList<byte> ToBytes(GeneralExceptionCodes previousExceptionCode,
              bool bootCountValid,
              byte bootCount,
              byte exceptionCount)
        {
            // Layout written below, by offset: 0-1 group, 2-3 exception code, 4-5 zero, 6-7
            // previous code, 8-12 zero, 13 flag byte, 14 boot count, 15 exception count. These are
            // the offsets FromBytes reads, so ToBytes output decodes back to the same four values.
            var builder = new List<byte>();

            // The group word comes from the static ExceptionGroup, the same value FromBytes
            // compares against, so the encoder and decoder stay in step.
            builder.AddRange(((int) AfsReadExceptionLogV1BootloaderDoubleExceptionRecordFrame.ExceptionGroup).ToBigEndianBytes(2));
            builder.AddRange(((int) GeneralExceptionCodes.BootloaderDoubleException).ToBigEndianBytes(2));
            builder.AddRange(new byte[2]); // ClassState

            // split 32 onto the previous exception code (encoded as 16 bit)
            builder.AddRange(((int) previousExceptionCode).ToBigEndianBytes(2));
            // Five zero bytes fill offsets 8-12 so the flag byte lands at 13, where FromBytes
            // looks for it.
            builder.AddRange(new byte[5]); // PrimarySource, Line, Pc

            // bootCount section
            byte bootCountValidMask = 0;
            // Only bit 0 carries BootCountValid. The other seven bits of offset 13 are written as
            // zero and are masked off when decoding.
            if (bootCountValid) bootCountValidMask |= (1 << 0);
            
            builder.Add(bootCountValidMask);
            builder.AddRange(bootCount.ToBigEndianBytes(1));

            // exception count section
            builder.AddRange(exceptionCount.ToBigEndianBytes(1));
            // Pads with zeros up to the 40-byte record size. The fields above take 16 bytes, so 24
            // zero bytes are appended.
            if (builder.Count < 40) builder.AddRange(new byte[40 - builder.Count]);

            return builder;
        }

        /// <inheritdoc cref="IAfsReadExceptionLogV1BootloaderDoubleExceptionRecordFrame"/>
        public static (GeneralExceptionCodes PreviousExceptionCode, bool BootCountValid, byte BootCount,
                byte ExceptionCount)
            FromBytes(
                ArraySegment<byte> bytes)
        {
            // The segment must hold at least the four bytes read by these two checks. A mismatch
            // in either word throws PiccoloProtocolCommandException, which rejects records of
            // another kind.
            if ((ExceptionGroups) bytes.GetUInt16(0) != AfsReadExceptionLogV1BootloaderDoubleExceptionRecordFrame.ExceptionGroup) throw new PiccoloProtocolCommandException("Unexpected exceptionGroup value");
            if ((GeneralExceptionCodes) bytes.GetUInt16(0 + 2) != GeneralExceptionCodes.BootloaderDoubleException) throw new PiccoloProtocolCommandException("Unexpected exceptionCode value");
            // Each later field has its own length guard and falls back to 0 or false when the
            // segment ends before it: the previous code needs at least 8 bytes, the flag 14, the
            // boot count 15 and the exception count 16. For example, a 14-byte segment yields its
            // previous code and flag but a boot count and exception count of 0.
            var previousExceptionCode = bytes.Count < 8 ? 0 : bytes.GetUInt16(0 + 6);
            var bootCountValid = bytes.Count >= 14 && (bytes.Array[bytes.Offset + 0 + 13] & (1 << 0)) != 0;
            var bootCount = bytes.Count < 15 ? (byte) 0 : bytes.Array[bytes.Offset + 0 + 14];
            var exceptionCount = bytes.Count < 16 ? (byte) 0 : bytes.Array[bytes.Offset + 0 + 15];


            // The previous code is read as a 16-bit number and only cast to GeneralExceptionCodes
            // here, so a value with no matching enum member passes through unchanged.
            return ((GeneralExceptionCodes) previousExceptionCode, bootCountValid, bootCount, exceptionCount);
        }

        /// <inheritdoc cref="IAfsReadExceptionLogV1BootloaderDoubleExceptionRecordFrame"/>
        public static IAfsReadExceptionLogV1BootloaderDoubleExceptionRecordFrame[] ArrayFromBytes(ArraySegment<byte> bytes,
            ushort numBytesPerFrame)
        {
            // Only whole slices count, by integer division: 100 bytes at 40 per frame gives 2
            // frames, and the trailing 20 bytes are dropped. A numBytesPerFrame of 0 throws
            // DivideByZeroException here.
            var result = new AfsReadExceptionLogV1BootloaderDoubleExceptionRecordFrame[bytes.Count / numBytesPerFrame];
            var ix = 0;
            // The break for a partial slice matches the array size computed above, so every slot
            // of result is filled.
            for (var i = 0; i < bytes.Count; i += numBytesPerFrame)
            {
                // If there are not enough bytes to process a full additional message - skip the rest.
                if (bytes.Count - i < numBytesPerFrame) break;

                ArraySegment<byte> msgBytes;

                // pad to 40 bytes if it's too short
                if (numBytesPerFrame < 40)
                {
                    // Slices shorter than 40 bytes are copied into a fresh zeroed 40-byte buffer,
                    // so FromBytes sees trailing zeros. For example, with 32-byte frames each
                    // frame holds its 32 bytes followed by 8 zeros, and GetBytes later returns all
                    // 40.
                    var bytesCopy = new byte[40];
                    Array.Copy(bytes.Array, bytes.Offset + i, bytesCopy, 0, numBytesPerFrame);
                    msgBytes = new ArraySegment<byte>(bytesCopy);
                }
                else
                {
                    // Slices of 40 bytes or more are not copied. The frame's segment points into
                    // the caller's array at bytes.Offset + i.
                    msgBytes = new ArraySegment<byte>(bytes.Array, bytes.Offset + i, numBytesPerFrame);
                }

                result[ix++] =
                    new AfsReadExceptionLogV1BootloaderDoubleExceptionRecordFrame(msgBytes);
            }

            return result;
        }

        /***********************************************************************/
        /* Implement remaining interface properties and methods from generated */
        /***********************************************************************/
        #region IAfsReadExceptionLogV1DefaultRecordFrame+

        /// <inheritdoc cref="IAfsReadExceptionLogV1DefaultRecordFrame" />
        public override bool Equals(object obj)
        {
            // Equality uses decoded values only and does not compare raw bytes. A padded 32-byte
            // record and a 40-byte record carrying the same fields are therefore equal, as are
            // records that differ only in zero-filled or unread bits.
            if (ReferenceEquals(this, obj)) return true;
            if (!(obj is AfsReadExceptionLogV1BootloaderDoubleExceptionRecordFrame other))
                return false;

            return ExceptionCode.Equals(other.ExceptionCode) &&
                   PreviousExceptionCode.Equals(other.PreviousExceptionCode) &&
                   BootCountValid.Equals(other.BootCountValid) &&
                   BootCount.Equals(other.BootCount) &&
                   ExceptionCount.Equals(other.ExceptionCount);
        }

        /// <inheritdoc cref="IAfsReadExceptionLogV1DefaultRecordFrame" />
        public override int GetHashCode()
        {
            unchecked
            {
                // Each field hash is multiplied by the same 397 and XORed in, so the result does
                // not depend on field order. Equal frames get equal hashes because the same fields
                // as Equals are used, and unchecked lets the multiplication wrap instead of
                // throwing.
                var hashCode = 0;
                hashCode ^= ExceptionCode.GetHashCode() * 397;
                hashCode ^= PreviousExceptionCode.GetHashCode() * 397;
                hashCode ^= BootCountValid.GetHashCode() * 397;
                hashCode ^= BootCount.GetHashCode() * 397;
                hashCode ^= ExceptionCount.GetHashCode() * 397;
                return hashCode;
            }
        }

        /// <inheritdoc cref="IAfsReadExceptionLogV1DefaultRecordFrame" />
        public override string ToString()
        {
            var sb = new StringBuilder("AfsReadExceptionLogV1BootloaderDoubleExceptionRecordFrame(");

            // ExceptionGroup is static, so every instance prints the same group value.
            sb.Append($"ExceptionGroup: {ExceptionGroup}");
            sb.Append($", ExceptionCode: {ExceptionCode}");
            sb.Append($", PreviousExceptionCode: {PreviousExceptionCode}");
            sb.Append($", BootCountValid: {BootCountValid}");
            sb.Append($", BootCount: {BootCount}");
            sb.Append($", ExceptionCount: {ExceptionCount}");

            sb.Append(")");
            return sb.ToString();
        }

        /// <inheritdoc cref="IAfsReadExceptionLogV1DefaultRecordFrame" />
        public IReadOnlyList<byte> GetBytes()
        {
            // Returns the stored segment, holding the bytes the frame was built from (padded to 40
            // if ArrayFromBytes widened it), not bytes re-encoded from the properties.
            return this._rawBytes;
        }
        

        /// <inheritdoc cref="IAfsReadExceptionLogV1DefaultRecordFrame" />
        public IAfsReadExceptionLogV1BootloaderDoubleExceptionRecordFrame AsBootloaderDoubleExceptionRecordFrame()
        {
            // The As methods act as a type switch over the record interface. This kind returns
            // itself from its own frame and base-frame accessors and null from every other one, so
            // a caller tests the result for null instead of casting.
            return this;
        }

        /// <inheritdoc cref="IAfsReadExceptionLogV1DefaultRecordFrame" />
        public IAfsReadExceptionLogV1CfxDoubleExceptionRecordFrame AsCfxDoubleExceptionRecordFrame()
        {
            return null;
        }

        /// <inheritdoc cref="IAfsReadExceptionLogV1DefaultRecordFrame" />
        public IAfsReadExceptionLogV1CfxExceptionRecordFrame AsCfxExceptionRecordFrame()
        {
            return null;
        }

        /// <inheritdoc cref="IAfsReadExceptionLogV1DefaultRecordFrame" />
        public IAfsReadExceptionLogV1CfxInterimWatchdogRecordFrame AsCfxInterimWatchdogRecordFrame()
        {
            return null;
        }

        /// <inheritdoc cref="IAfsReadExceptionLogV1DefaultRecordFrame" />
        public IAfsReadExceptionLogV1Cm3ExceptionRecordFrame AsCm3ExceptionRecordFrame()
        {
            return null;
        }

        /// <inheritdoc cref="IAfsReadExceptionLogV1DefaultRecordFrame" />
        public IAfsReadExceptionLogV1Cm3HardwareWatchdogRecordFrame AsCm3HardwareWatchdogRecordFrame()
        {
            return null;
        }

        /// <inheritdoc cref="IAfsReadExceptionLogV1DefaultRecordFrame" />
        public IAfsReadExceptionLogV1Cm3NvmWriteErrorFrame AsCm3NvmWriteErrorFrame()
        {
            return null;
        }

        /// <inheritdoc cref="IAfsReadExceptionLogV1DefaultRecordFrame" />
        public IAfsReadExceptionLogV1DefaultRecordFrame AsDefaultRecordFrame()
        {
            return null;
        }

        /// <inheritdoc cref="IAfsReadExceptionLogV1DefaultRecordFrame" />
        public IAfsReadExceptionLogV1GeneralRecordFrame AsGeneralRecordFrame()
        {
            return null;
        }

        /// <inheritdoc cref="IAfsReadExceptionLogV1DefaultRecordFrame" />
        public IAfsReadExceptionLogV1QpAssertionRecordFrame AsQpAssertionRecordFrame()
        {
            return null;
        }

        /// <inheritdoc cref="IAfsReadExceptionLogV1DefaultRecordFrame" />
        public IAfsReadExceptionLogV1QpErrorRecordFrame AsQpErrorRecordFrame()
        {
            return null;
        }

        /// <inheritdoc cref="IAfsReadExceptionLogV1DefaultRecordFrame" />
        public IAfsReadExceptionLogV1QpExceptionRecordFrame AsQpExceptionRecordFrame()
        {
            return null;
        }


        /// <inheritdoc cref="IAfsReadExceptionLogV1DefaultRecordFrame" />
        public IAfsReadExceptionLogV1BootloaderDoubleExceptionRecordBaseFrame AsBootloaderDoubleExceptionRecordBaseFrame()
        {
            return this;
        }

        /// <inheritdoc cref="IAfsReadExceptionLogV1DefaultRecordFrame" />
        public IAfsReadExceptionLogV1CfxDoubleExceptionRecordBaseFrame AsCfxDoubleExceptionRecordBaseFrame()
        {
            return null;
        }

        /// <inheritdoc cref="IAfsReadExceptionLogV1DefaultRecordFrame" />
        public IAfsReadExceptionLogV1CfxExceptionRecordBaseFrame AsCfxExceptionRecordBaseFrame()
        {
            return null;
        }

        /// <inheritdoc cref="IAfsReadExceptionLogV1DefaultRecordFrame" />
        public IAfsReadExceptionLogV1CfxInterimWatchdogRecordBaseFrame AsCfxInterimWatchdogRecordBaseFrame()
        {
            return null;
        }

        /// <inheritdoc cref="IAfsReadExceptionLogV1DefaultRecordFrame" />
        public IAfsReadExceptionLogV1Cm3ExceptionRecordBaseFrame AsCm3ExceptionRecordBaseFrame()
        {
            return null;
        }

        /// <inheritdoc cref="IAfsReadExceptionLogV1DefaultRecordFrame" />
        public IAfsReadExceptionLogV1Cm3HardwareWatchdogRecordBaseFrame AsCm3HardwareWatchdogRecordBaseFrame()
        {
            return null;
        }

        /// <inheritdoc cref="IAfsReadExceptionLogV1DefaultRecordFrame" />
        public IAfsReadExceptionLogV1Cm3NvmWriteErrorBaseFrame AsCm3NvmWriteErrorBaseFrame()
        {
            return null;
        }

        /// <inheritdoc cref="IAfsReadExceptionLogV1DefaultRecordFrame" />
        public IAfsReadExceptionLogV1DefaultRecordBaseFrame AsDefaultRecordBaseFrame()
        {
            return null;
        }

        /// <inheritdoc cref="IAfsReadExceptionLogV1DefaultRecordFrame" />
        public IAfsReadExceptionLogV1GeneralRecordBaseFrame AsGeneralRecordBaseFrame()
        {
            return null;
        }

        /// <inheritdoc cref="IAfsReadExceptionLogV1DefaultRecordFrame" />
        public IAfsReadExceptionLogV1QpAssertionRecordBaseFrame AsQpAssertionRecordBaseFrame()
        {
            return null;
        }

        /// <inheritdoc cref="IAfsReadExceptionLogV1DefaultRecordFrame" />
        public IAfsReadExceptionLogV1QpErrorRecordBaseFrame AsQpErrorRecordBaseFrame()
        {
            return null;
        }

        /// <inheritdoc cref="IAfsReadExceptionLogV1DefaultRecordFrame" />
        public IAfsReadExceptionLogV1QpExceptionRecordBaseFrame AsQpExceptionRecordBaseFrame()
        {
            return null;
        }

        #endregion
    }
}
