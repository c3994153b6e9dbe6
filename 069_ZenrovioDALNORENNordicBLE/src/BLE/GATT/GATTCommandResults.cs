/*
 * Parses the results of GATT discovery commands: finding a service by UUID, and discovering
 * primary services, characteristics and descriptors. Each result starts with a 2-byte connection
 * handle followed by a BLEGattError. The rest of the payload is read only when that error's Status
 * is zero. The public FillFromBuffer overloads check only that six bytes remain after offset
 * before delegating to FillFromBufferImpl. A successful status with a truncated payload therefore
 * fails later, inside the slicing or a child parser.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.Extensions.Logging;
using Serilog.Extensions.Logging;
using Zenrovio.DALNOREN.NordicBLE.Communication.Serial.NordicByteProtocol;

namespace Zenrovio.DALNOREN.NordicBLE.BLE.GATT
{
    /// <summary>
    /// Outcome of a service search by UUID, giving the handle range of the service that was found.
    /// </summary>
    public class FindServiceByUuidResult : AbstractWireTranslator
    {
        public ushort ConnHandle { get; private set; }
        public IBLEGattError Status { get; private set; }
        public ushort StartHandle { get; private set; }
        public ushort EndHandle { get; private set; }

        #region AbstractWireTranslator

        public override int WireSizeInBytes => 10;

        public override void FillFromBuffer(ReadOnlySpan<byte> buf, int offset = 0)
        {
            // For example, a buffer of 8 bytes with offset 3 leaves 5, which is below 6, so it
            // throws. The message quotes WireSizeInBytes, but the threshold used is 6.
            if (buf.Length - offset < 6)
            {
                throw new ArgumentOutOfRangeException(nameof(buf),
                                                      $"Provided buf and offset are null or smaller than wire size, buf len: {buf.Length}, offset: {offset}, wire size: {WireSizeInBytes}");
            }

            FillFromBufferImpl(buf, offset);
        }

        /// <summary>
        /// Same length check as the span overload, then parses the memory's span.
        /// </summary>
        public override void FillFromBuffer(ReadOnlyMemory<byte> buf, int offset = 0)
        {
            if (buf.Length - offset < 6)
            {
                throw new ArgumentOutOfRangeException(nameof(buf),
                                                      $"Provided buf and offset are null or smaller than wire size, buf len: {buf.Length}, offset: {offset}, wire size: {WireSizeInBytes}");
            }

            FillFromBufferImpl(buf.Span, offset);
        }

        protected override void FillFromBufferImpl(ReadOnlySpan<byte> buf, int offset = 0)
        {
            var rest = buf.Slice(offset);
            ConnHandle = BitConverter.ToUInt16(rest.Slice(0, 2)
                                                   .ToArray(), 0);
            rest   = rest.Slice(2);
            Status = new BLEGattError();
            ((IWireStructure) Status).FillFromBuffer(rest);
            // On a nonzero status, StartHandle and EndHandle are not touched, so they keep their
            // earlier values, which are zero on a new object.
            if (Status.Status == 0)
            {
                rest       = rest.Slice(Status.WireSizeInBytes);
                StartHandle = BitConverter.ToUInt16(rest.Slice(0, 2)
                                                         .ToArray(), 0);
                rest   = rest.Slice(2);
                EndHandle = BitConverter.ToUInt16(rest.Slice(0, 2)
                                                       .ToArray(), 0);

            }


        }

        protected override int FillToBufferImpl(Memory<byte> buf, int offset = 0)
        {
            throw new NotImplementedException();
        }

        #endregion
    }

    /// <summary>
    /// Result of primary-service discovery, holding one service when the status is zero.
    /// </summary>
    public class DiscoveryPrimaryServicesResult : AbstractWireTranslator
    {
        public ushort ConnHandle { get; private set; }
        public IBLEGattError Status { get; private set; }
        public IGATTService Service { get; private set; }
        public override int WireSizeInBytes => 10;

        public override void FillFromBuffer(ReadOnlySpan<byte> buf, int offset = 0)
        {
            if (buf.Length - offset < 6)
            {
                throw new ArgumentOutOfRangeException(nameof(buf),
                                                      $"Provided buf and offset are null or smaller than wire size, buf len: {buf.Length}, offset: {offset}, wire size: {WireSizeInBytes}");
            }

            FillFromBufferImpl(buf, offset);
        }

        public override void FillFromBuffer(ReadOnlyMemory<byte> buf, int offset = 0)
        {
            if (buf.Length - offset < 6)
            {
                throw new ArgumentOutOfRangeException(nameof(buf),
                                                      $"Provided buf and offset are null or smaller than wire size, buf len: {buf.Length}, offset: {offset}, wire size: {WireSizeInBytes}");
            }

            FillFromBufferImpl(buf.Span, offset);
        }

        protected override void FillFromBufferImpl(ReadOnlySpan<byte> buf, int offset = 0)
        {
            var rest = buf.Slice(offset);
            ConnHandle = BitConverter.ToUInt16(rest.Slice(0, 2)
                                                   .ToArray(), 0);
            rest   = rest.Slice(2);
            Status = new BLEGattError();
            ((IWireStructure) Status).FillFromBuffer(rest);
            if (Status.Status == 0)
            {
                rest = rest.Slice(Status.WireSizeInBytes);
                // GATTService parses itself in its constructor from the bytes after the error.
                var svc = new GATTService(rest);
                Service = svc;

            }
        }

        protected override int FillToBufferImpl(Memory<byte> buf, int offset = 0)
        {
            throw new NotImplementedException();
        }
    }

    /// <summary>
    /// Result of characteristic discovery, holding one characteristic when the status is zero.
    /// </summary>
    public class DiscoverCharacteristicResult : AbstractWireTranslator
    {
        public ushort ConnHandle { get; private set; }
        public IBLEGattError Status { get; private set; }
        public IGATTCharacteristic Characteristic { get; private set; }
        /// <summary>
        /// Until a characteristic is parsed, or when the status is nonzero, the size falls back to
        /// 6 + 28 = 34.
        /// </summary>
        public override int WireSizeInBytes => 6 + (Characteristic?.WireSizeInBytes ?? 28);

        protected override void FillFromBufferImpl(ReadOnlySpan<byte> buf, int offset = 0)
        {
            var rest = buf.Slice(offset);
            ConnHandle = BitConverter.ToUInt16(rest.Slice(0, 2)
                                                   .ToArray(), 0);
            rest   = rest.Slice(2);
            Status = new BLEGattError();
            ((IWireStructure)Status).FillFromBuffer(rest);
            // The cursor moves past the error before the status check; nothing after it is read on
            // failure.
            rest = rest.Slice(Status.WireSizeInBytes);
            if (Status.Status == 0)
            {
                // The characteristic is created and filled only on success, so a failed result
                // leaves Characteristic as it was.
                Characteristic = new GATTCharacteristic();
                ((IWireStructure)Characteristic).FillFromBuffer(rest);
            }
        }

        public override void FillFromBuffer(ReadOnlySpan<byte> buf, int offset = 0)
        {
            if (buf.Length - offset < 6)
            {
                throw new ArgumentOutOfRangeException(nameof(buf),
                                                      $"Provided buf and offset are null or smaller than wire size, buf len: {buf.Length}, offset: {offset}, wire size: {WireSizeInBytes}");
            }

            FillFromBufferImpl(buf, offset);
        }

        public override void FillFromBuffer(ReadOnlyMemory<byte> buf, int offset = 0)
        {
            if (buf.Length - offset < 6)
            {
                throw new ArgumentOutOfRangeException(nameof(buf),
                                                      $"Provided buf and offset are null or smaller than wire size, buf len: {buf.Length}, offset: {offset}, wire size: {WireSizeInBytes}");
            }

            FillFromBufferImpl(buf.Span, offset);
        }

        protected override int FillToBufferImpl(Memory<byte> buf, int offset = 0)
        {
            throw new NotImplementedException();
        }
    }


    /// <summary>
    /// Result of descriptor discovery: the owning characteristic's value handle and one descriptor.
    /// </summary>
    public class DiscoverDescriptorResult : AbstractWireTranslator
    {
        public ushort ConnHandle { get; private set; }
        public IBLEGattError Status { get; private set; }
        public ushort CharacteristicValueHandle { get; private set; }
        public IGATTDescriptor Descriptor { get; private set; }

        /// <summary>
        /// Adding 6 to a null size gives null, so the size is 0 until a descriptor is parsed. With
        /// a parsed descriptor of size n, it is 6 + n.
        /// </summary>
        public override int WireSizeInBytes => (6 + Descriptor?.WireSizeInBytes).GetValueOrDefault();

        public override void FillFromBuffer(ReadOnlySpan<byte> buf, int offset = 0)
        {
            if (buf.Length - offset < 6)
            {
                throw new ArgumentOutOfRangeException(nameof(buf),
                                                      $"Provided buf and offset are null or smaller than wire size, buf len: {buf.Length}, offset: {offset}, wire size: {WireSizeInBytes}");
            }

            FillFromBufferImpl(buf, offset);
        }

        public override void FillFromBuffer(ReadOnlyMemory<byte> buf, int offset = 0)
        {
            if (buf.Length - offset < 6)
            {
                throw new ArgumentOutOfRangeException(nameof(buf),
                                                      $"Provided buf and offset are null or smaller than wire size, buf len: {buf.Length}, offset: {offset}, wire size: {WireSizeInBytes}");
            }

            FillFromBufferImpl(buf.Span, offset);
        }

        protected override void FillFromBufferImpl(ReadOnlySpan<byte> buf, int offset = 0)
        {
            try
            {
                var rest = buf.Slice(offset);
                ConnHandle = BitConverter.ToUInt16(rest.Slice(0, 2)
                                                       .ToArray(), 0);
                rest   = rest.Slice(2);
                Status = new BLEGattError();
                ((IWireStructure)Status).FillFromBuffer(rest);
                rest = rest.Slice(Status.WireSizeInBytes);
                // On a nonzero status, CharacteristicValueHandle and Descriptor keep their earlier
                // values.
                if (Status.Status == 0)
                {
                    // The characteristic's value handle comes before the descriptor bytes, taking
                    // 2 bytes.
                    CharacteristicValueHandle = BitConverter.ToUInt16(rest.Slice(0, 2)
                                                                          .ToArray(), 0);
                    rest                      = rest.Slice(2);
                    Descriptor                = new GATTDescriptor();
                    ((IWireStructure)Descriptor).FillFromBuffer(rest);

                }
            }
            catch (ArgumentOutOfRangeException)
            {
                throw;
            }
        }

        protected override int FillToBufferImpl(Memory<byte> buf, int offset = 0)
        {
            throw new NotImplementedException();
        }
    }
}
