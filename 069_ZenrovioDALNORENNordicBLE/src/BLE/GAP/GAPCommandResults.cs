/*
 * Converts GAP structures between raw byte buffers and objects. Each class derives from
 * AbstractWireTranslator and reports its size through WireSizeInBytes. It reads fields in wire
 * order by keeping a span cursor named rest and slicing it forward after each field. A nested
 * structure is read by creating the child object, calling its FillFromBuffer on the remaining
 * span, and then advancing past it. Multi-byte values go through BitConverter, so they follow the
 * host's byte order. DisconnectEvent can also be built straight from an INordicVCPCommand, which
 * checks the payload lengths before parsing.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Logging.Abstractions;
using Serilog.Extensions.Logging;
using Zenrovio.DALNOREN.NordicBLE.BLE.SMP;
using Zenrovio.DALNOREN.NordicBLE.Communication;
using Zenrovio.DALNOREN.NordicBLE.Communication.Serial.NordicByteProtocol;

namespace Zenrovio.DALNOREN.NordicBLE.BLE.GAP
{
    /// <summary>
    /// Connection and scan parameters packed as eight consecutive 16-bit fields, readable from and
    /// writable to a buffer.
    /// </summary>
    public class GAPConnectionParams
        : AbstractWireTranslator
            , IGAPConnectionParameters
    {
        #region Constants

        public const ushort DefaultMinConnectionEventLength = 16;
        public const ushort DefaultMaxConnectionEventLength = 768;
        public const ushort DefaultScanInterval             = 32;
        public const ushort DefaultScanWindow               = 16;
        public const ushort DefaultConnectionInterval       = 6;
        public const ushort DefaultLatency                  = 0;
        public const ushort DefaultSupervisionTimeout       = 300;

        #endregion

        #region AbstractWireTranslator

        /// <summary>
        /// Eight 2-byte fields laid out in the order the properties are declared, from scan_itvl to
        /// max_ce_len.
        /// </summary>
        public override int WireSizeInBytes => 16;

        #endregion

        #region IGAPConnectionParameters

        public ushort scan_itvl { get; set; }
        public ushort scan_window { get; set; }
        public ushort itvl_min { get; set; }
        public ushort itvl_max { get; set; }
        public ushort latency { get; set; }
        public ushort supervision_timeout { get; set; }
        public ushort min_ce_len { get; set; }
        public ushort max_ce_len { get; set; }


        #endregion


        /// <summary>
        /// Reads the eight fields in declaration order, advancing the cursor by 2 bytes after each
        /// one.
        /// </summary>
        protected override void FillFromBufferImpl(ReadOnlySpan<byte> buf, int offset = 0)
        {
            // Slicing exactly 16 bytes first makes a buffer shorter than offset + 16 throw
            // ArgumentOutOfRangeException before any property is changed.
            var rest = buf.Slice(offset, WireSizeInBytes);
            scan_itvl = BitConverter.ToUInt16(rest.Slice(0, 2)
                                                 .ToArray(), 0);
            rest      = rest.Slice(2);
            scan_window = BitConverter.ToUInt16(rest.Slice(0, 2)
                                                    .ToArray(), 0);
            rest     = rest.Slice(2);
            itvl_min = BitConverter.ToUInt16(rest.Slice(0, 2)
                                                 .ToArray(), 0);
            rest     = rest.Slice(2);
            itvl_max = BitConverter.ToUInt16(rest.Slice(0, 2)
                                                 .ToArray(), 0);
            rest   = rest.Slice(2);
            latency = BitConverter.ToUInt16(rest.Slice(0, 2)
                                                .ToArray(), 0);
            rest               = rest.Slice(2);
            supervision_timeout = BitConverter.ToUInt16(rest.Slice(0, 2)
                                                            .ToArray(), 0);
            rest    = rest.Slice(2);
            min_ce_len = BitConverter.ToUInt16(rest.Slice(0, 2)
                                                   .ToArray(), 0);
            rest    = rest.Slice(2);
            max_ce_len = BitConverter.ToUInt16(rest.Slice(0, 2)
                                                   .ToArray(), 0);

        }

        /// <summary>
        /// Writes the fields in the same order that FillFromBufferImpl reads them, so a write
        /// followed by a read restores every property. The destination needs 16 bytes from offset,
        /// or a CopyTo throws partway through.
        /// </summary>
        protected override int FillToBufferImpl(Memory<byte> buf, int offset = 0)
        {
            var rest =  buf.Span.Slice(offset);
            BitConverter.GetBytes(scan_itvl).CopyTo(rest);
            rest = rest.Slice(2);
            BitConverter.GetBytes(scan_window).CopyTo(rest);
            rest = rest.Slice(2);
            BitConverter.GetBytes(itvl_min).CopyTo(rest);
            rest = rest.Slice(2);
            BitConverter.GetBytes(itvl_max).CopyTo(rest);
            rest = rest.Slice(2);
            BitConverter.GetBytes(latency).CopyTo(rest);
            rest = rest.Slice(2);
            BitConverter.GetBytes(supervision_timeout).CopyTo(rest);
            rest = rest.Slice(2);
            BitConverter.GetBytes(min_ce_len).CopyTo(rest);
            rest = rest.Slice(2);
            BitConverter.GetBytes(max_ce_len).CopyTo(rest);
            rest = rest.Slice(2);
            return WireSizeInBytes;
        }

        /// <summary>
        /// Prints only the connection-interval, latency, timeout and event-length fields; the two
        /// scan fields are left out.
        /// </summary>
        public override string ToString()
        {
            return
                $"Interval Min: {itvl_min}, Max: {itvl_max}, Latency: {latency}, Timeout: {supervision_timeout}, CE_Len Min: {min_ce_len}, CE_Len Max: {max_ce_len}";
        }
    }

    /// <summary>
    /// Result of a connection attempt: a 4-byte signed status followed by a 2-byte connection
    /// handle.
    /// </summary>
    public class ConnectionAttemptResult : AbstractWireTranslator, IConnectionAttemptResult
    {
        #region IConnectionAttemptResult

        /// <summary>
        /// Error code from attempt, if any
        /// </summary>
        public int Status { get; set; }
        /// <summary>
        /// Nordic SoftDevice's connection handle
        /// </summary>
        public ushort Connhandle { get; set; }

        #endregion

        #region AbstractWireTranslator

        public override int WireSizeInBytes => 6;

        protected override void FillFromBufferImpl(ReadOnlySpan<byte> buf, int offset = 0)
        {
            var rest = buf.Slice(offset);
            // ToArray copies everything after offset, and BitConverter reads only the first four
            // bytes of that copy; it throws if fewer than four bytes remain.
            Status = BitConverter.ToInt32(rest.ToArray(), 0);
            rest  = rest.Slice(4);
            Connhandle = BitConverter.ToUInt16(rest.ToArray(), 0);
        }

        /// <summary>
        /// Writes the status and then the handle, which fills the 6 bytes that WireSizeInBytes
        /// reports.
        /// </summary>
        protected override int FillToBufferImpl(Memory<byte> buf, int offset = 0)
        {
            var rest = buf.Span.Slice(offset);
            BitConverter.GetBytes(Status).CopyTo(rest);
            rest = rest.Slice(4);
            BitConverter.GetBytes(Connhandle).CopyTo(rest);

            return WireSizeInBytes;
        }

        #endregion
    }

    /// <summary>
    /// Connection status as received from the wire: two 16-bit values, a security state, and two
    /// optional addresses. An address slot whose first six bytes are zero is treated as empty.
    /// </summary>
    public class ConnectionStatus
        : AbstractWireTranslator
            , IConnectionStatus
    {
        /// <summary>
        /// Six zero bytes, compared against the start of each address slot to detect an empty
        /// address.
        /// </summary>
        private static readonly byte[] EmptyAddressBytes = new byte[6];

        #region AbstractWireTranslator

        /// <summary>
        /// The size depends on what has been parsed. With nothing parsed it is 4 + 4 + 2 × 7 = 22.
        /// Both address slots are sized from AdvertisingAddress alone.
        /// </summary>
        public override int WireSizeInBytes
            => (SecurityState?.WireSizeInBytes).GetValueOrDefault(4)
             + 4
             + 2 * (AdvertisingAddress?.WireSizeInBytes).GetValueOrDefault(7);

        #endregion

        #region IConnectionStatus

        public ushort ConnStatus { get; private set; }
        public ushort ConnHandle { get; private set; }
        public IGAPSecurityState SecurityState { get; private set; }
        public IBLEAddr AdvertisingAddress { get; private set; }
        public IBLEAddr IdentityAddress { get; private set; }

        #endregion

        /// <summary>
        /// Reads ConnStatus and ConnHandle, then the security state, then the advertising-address
        /// slot and then the identity-address slot.
        /// </summary>
        protected override void FillFromBufferImpl(ReadOnlySpan<byte> buf, int offset = 0)
        {
            var rest = buf.Slice(offset);
            ConnStatus = BitConverter.ToUInt16(rest.Slice(0, 2)
                                                  .ToArray(), 0);
            rest       = rest.Slice(2);
            ConnHandle = BitConverter.ToUInt16(rest.Slice(0, 2)
                                                  .ToArray(), 0);

            rest = rest.Slice(2);
            SecurityState = new GAPSecurityState();
            ((IWireStructure)SecurityState).FillFromBuffer(rest);
            // The cursor advances by the size that the freshly parsed security state reports, not
            // by a fixed count.
            rest = rest.Slice(SecurityState.WireSizeInBytes);
            // An address is parsed only when the next six bytes are not all zero.
            // Otherwise the property stays null.
            if (!rest.StartsWith(EmptyAddressBytes.AsSpan()))
            {
                AdvertisingAddress = new BLEAddr();
                ((IWireStructure)AdvertisingAddress).FillFromBuffer(rest);
            }
            // When the advertising address is left null, the slot is still skipped as 7 bytes, so
            // the identity slot starts at the same place either way.
            rest = rest.Slice(AdvertisingAddress?.WireSizeInBytes ?? 7);
            if (!rest.StartsWith(EmptyAddressBytes.AsSpan()))
            {
                IdentityAddress = new BLEAddr();
                ((IWireStructure)IdentityAddress).FillFromBuffer(rest);
            }
        }

        protected override int FillToBufferImpl(Memory<byte> buf, int offset = 0)
        {
            throw new NotImplementedException();
        }
    }

    /// <summary>
    /// This event is sent when a client disconnects from a GAP mediated BLE connection, the normal case.
    /// </summary>
    public class DisconnectEvent
        : AbstractWireTranslator
            , IDisconnectEvent
    {
        #region IDisconnectEvent

        /// <summary>
        /// Not filled by parsing; it is set only through the property.
        /// </summary>
        public bool CommLayersDownReport { get;  set; }

        public int Reason { get; set; }
        public IBLEGAPConnDesc Conn { get; set; }

        #endregion

        #region AbstractWireTranslator

        /// <summary>
        /// A 4-byte reason plus a BLEGAPConnDesc, so 4 + 44 = 48 bytes. A temporary descriptor is
        /// created only to ask for its size.
        /// </summary>
        public override int WireSizeInBytes => sizeof(int) + new BLEGAPConnDesc().WireSizeInBytes;

        /// <summary>
        /// Reads the 4-byte reason and then the connection descriptor that follows it.
        /// </summary>
        protected override void FillFromBufferImpl(ReadOnlySpan<byte> buf, int offset = 0)
        {
            var rest = buf.Slice(offset);
            // ToArray copies everything after offset, and BitConverter reads only the first four
            // bytes of that copy as the reason.
            Reason = BitConverter.ToInt32(rest.ToArray(), 0);
            rest   = rest.Slice(4);
            Conn   = new BLEGAPConnDesc();
            ((IWireStructure)Conn).FillFromBuffer(buf.Slice(offset), 4);
        }

        /// <summary>
        /// Don't use, this is function isn't implemented
        /// </summary>
        protected override int FillToBufferImpl(Memory<byte> buf, int offset = 0)
        {
            throw new NotImplementedException(
                "GAP disconnect events don't need to be serialized to a byte buffer from the client API");
        }

        #endregion

        /// <summary>
        /// Checks the command before parsing its Store from the start.
        /// </summary>
        public DisconnectEvent(INordicVCPCommand cmd)
        {
            if (cmd == null)
                throw new ArgumentNullException(nameof(cmd));
            // A null Header gives int.MinValue, which is below 48, so a missing header is rejected
            // the same way as a payload shorter than 48 bytes.
            if ((cmd.Header?.PayloadLength ?? int.MinValue) < WireSizeInBytes)
                throw new ArgumentOutOfRangeException(nameof(cmd), "Command header was null or payload length too small.");
            // A header that claims more payload than Store actually holds is rejected before any
            // byte is read.
            if (cmd.Header.PayloadLength > (cmd?.Store.Length ?? 0))
                throw new ArgumentOutOfRangeException(nameof(cmd),
                                                      "Header payload length: " + cmd.Header.PayloadLength
                                                                                + ", buffer length: " + (cmd?.Store.Length ?? -1));
            FillFromBuffer(cmd.Store);

        }

        /// <summary>
        /// Leaves every property at its default, with Conn null, for callers that fill the event
        /// themselves.
        /// </summary>
        public DisconnectEvent()
        {
                
        }
    }


    /// <summary>
    /// Parsed view of a connection: security state, four addresses, timing values, role and clock
    /// accuracy. Parsing is the only direction this class supports.
    /// </summary>
    public class BLEGAPConnDesc : AbstractWireTranslator, IBLEGAPConnDesc
    {
        #region IBLEGAPConnDesc

        public IBLEGAPSecState GAPSecurityState { get; set; }

        public IBLEAddr OurIDAddr { get; set; }
        public IBLEAddr PeerIDAddr { get; set; }
        public IBLEAddr OurOTAAddr { get; set; }
        public IBLEAddr PeerOTAAddr { get; set; }

        public ushort ConnHandle { get; set; }
        public ushort ConnItvl { get; set; }
        public ushort ConnLatency { get; set; }
        public ushort SupervisionTimeout { get; set; }

        public GAPConnectionRole Role { get; set; }

        public byte MasterClockAccuracy { get; set; }

        #endregion

        #region AbstractWireTranslator

        /// <summary>
        /// Fixed at 44, regardless of the addresses' own sizes.
        /// </summary>
        public override int WireSizeInBytes => 44;

        /// <summary>
        /// Reads the security state, then four addresses in the order our identity, peer identity,
        /// our over-the-air and peer over-the-air. After those come four 16-bit values and two
        /// single bytes.
        /// </summary>
        protected override void FillFromBufferImpl(ReadOnlySpan<byte> buf, int offset = 0)
        {
            var rest = buf.Slice(offset);
            GAPSecurityState = new BLEGAPSecState();
            ((IWireStructure)GAPSecurityState).FillFromBuffer(rest);
            // Advances by 4 to match BLEGAPSecState.WireSizeInBytes, even though that class reads
            // only the first of those bytes.
            rest = rest.Slice(4);
            OurIDAddr = new BLEAddr();
            ((IWireStructure)OurIDAddr).FillFromBuffer(rest);
            // Each address advances the cursor by its own reported size.
            rest = rest.Slice(OurIDAddr.WireSizeInBytes);
            PeerIDAddr = new BLEAddr();
            ((IWireStructure)PeerIDAddr).FillFromBuffer(rest);
            rest = rest.Slice(PeerIDAddr.WireSizeInBytes);
            OurOTAAddr = new BLEAddr();
            ((IWireStructure)OurOTAAddr).FillFromBuffer(rest);
            rest = rest.Slice(OurOTAAddr.WireSizeInBytes);
            PeerOTAAddr = new BLEAddr();
            ((IWireStructure)PeerOTAAddr).FillFromBuffer(rest);

            rest       = rest.Slice(PeerOTAAddr.WireSizeInBytes);
            ConnHandle = BitConverter.ToUInt16(rest.Slice(0, 2)
                                                   .ToArray(), 0);
            rest   = rest.Slice(2);
            ConnItvl = BitConverter.ToUInt16(rest.Slice(0, 2)
                                                 .ToArray(), 0);
            rest = rest.Slice(2);
            ConnLatency = BitConverter.ToUInt16(rest.Slice(0, 2)
                                                    .ToArray(), 0);
            rest               = rest.Slice(2);
            SupervisionTimeout = BitConverter.ToUInt16(rest.Slice(0, 2)
                                                           .ToArray(), 0);
            rest = rest.Slice(2);
            // The byte is cast directly to the enum, so a value that GAPConnectionRole does not
            // define is kept as that raw number.
            Role = (GAPConnectionRole)rest[0];
            rest = rest.Slice(1);
            MasterClockAccuracy = rest[0];
        }

        protected override int FillToBufferImpl(Memory<byte> buf, int offset = 0)
        {
            throw new NotSupportedException(
                "GAP connection descriptors don't need to be serialized to a byte buffer from the client API");
        }

        #endregion
    }

    /// <summary>
    /// Encryption-change notification: a 4-byte signed status followed by a 2-byte connection
    /// handle.
    /// </summary>
    public class BLEGAPEncryptionChangedEvent : AbstractWireTranslator
    {
        #region Properties

        public int Status { get; private set; }
        public ushort ConnHandle { get; private set; }

        #endregion
        #region AbstractWireTranslator

        public override int WireSizeInBytes => 6;

        protected override int FillToBufferImpl(Memory<byte> buf, int offset = 0)
        {
            throw new NotImplementedException();
        }

        protected override void FillFromBufferImpl(ReadOnlySpan<byte> buf, int offset = 0)
        {
            var rest = buf.Slice(offset);
            Status = BitConverter.ToInt32(rest.Slice(0, 4)
                                              .ToArray(), 0);
            // Slice(4, 2) throws ArgumentOutOfRangeException when fewer than 6 bytes remain after
            // offset, so a short buffer is rejected before the handle is read.
            rest = rest.Slice(4, 2);
            ConnHandle = BitConverter.ToUInt16(rest.ToArray(), 0);
        }

        #endregion
    }

    /// <summary>
    /// Security flags and key size packed into a single byte, inside a 4-byte slot.
    /// </summary>
    public class BLEGAPSecState : AbstractWireTranslator, IBLEGAPSecState
    {
        #region AbstractWireTranslator

        /// <summary>
        /// Callers advance by 4, even though FillFromBufferImpl uses only the first byte.
        /// </summary>
        public override int WireSizeInBytes => 4;

        #endregion

        #region IBLEGAPSecState

        public bool Encrypted { get; set; }
        public bool Authenticated { get; set; }
        public bool Bonded { get; set; }
        public ushort KeySize { get; set; }

        #endregion

        #region IWireStructure

        protected override void FillFromBufferImpl(ReadOnlySpan<byte> buf, int offset = 0)
        {
            // Only the first byte of the slot is read.
            var rest = buf.Slice(offset, 1);
            // BitArray maps index 0 to the byte's least significant bit, so bits 0 to 2 become the
            // three flags. For example, 0x07 sets all three flags and gives KeySize 0.
            var data = new BitArray(rest.ToArray());
            Encrypted     = data.Get(0);
            Authenticated = data.Get(1);
            Bonded        = data.Get(2);
            // The top five bits hold the key size, shifted down. For example, 0b1000_0001 gives
            // Encrypted true and KeySize 16.
            KeySize       = (ushort)((rest[0] >> 3) & 0b0001_1111);
        }

        protected override int FillToBufferImpl(Memory<byte> buf, int offset = 0)
        {
            throw new NotSupportedException("Don't need to serialize security info in this library.");
        }

        #endregion
    }
}
