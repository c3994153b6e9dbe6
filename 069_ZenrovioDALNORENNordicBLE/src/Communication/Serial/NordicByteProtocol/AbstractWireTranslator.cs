using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Logging;
using Zenrovio.DALNOREN.NordicBLE.IoC;
using Zenrovio.DALNOREN.NordicBLE.Logging;
using System;

namespace Zenrovio.DALNOREN.NordicBLE.Communication.Serial.NordicByteProtocol
{
    /// <summary>
    /// AbstractWireTranslator provides a specialization and some defaults for the IWireTranslator behavior,
    /// common to all Nordic-byte-protocol message structs that must be serialized/deserialized to a WireStruct 
    /// that exists on the other end of a UART.
    /// </summary>
    public abstract class AbstractWireTranslator : IWireStructure, ILogConsumer
    {

        /// <summary>
        /// Size in bytes of the Wire Structure supported by the implementor.
        /// </summary>
        public abstract int WireSizeInBytes { get; }

        /// <summary>
        /// Trusted to fill the class from the buffer, after which all fields should accurately reflect the Wire Structure.
        /// In most use cases, buf[0] is the beginning of the Wire Structure.
        /// Offset is provided to allow this fill call to be called for relative structure access out of a buffer.
        /// </summary>
        protected abstract void FillFromBufferImpl(ReadOnlySpan<byte> buf, int offset = 0);

        /// <summary>
        /// Write all fields out to the buffer in proper wire order. In most use cases, 
        /// the implementor will fill the buf from buf[0] up to WireStructSizeInBYtes.
        /// Returns the number of bytes used in the buffer, or negative on failure.
        /// Callers should refrain from using this buffer in the event of negative return.
        /// </summary>
        protected abstract int FillToBufferImpl(Memory<byte> buf, int offset = 0);


        public AbstractWireTranslator(ILogger log)
        {
            Log = log;
        }

        public AbstractWireTranslator()
        {
            // Depends on the provider already holding an ILoggerFactory; otherwise GetService
            // returns null and the call on it throws.
            Log = NordicBLEInstanceProvider.CurrentServiceProvider.GetService<ILoggerFactory>().CreateLogger("WireTranslator");
        }

        /// <summary>
        /// Subclasses can override these sizes, but the bounds checks below use only
        /// WireSizeInBytes.
        /// </summary>
        protected virtual int FromWireToClassSizeInBytes => WireSizeInBytes;
        protected virtual int FromClassToWireSizeInBytes => WireSizeInBytes;

        public ILogger Log { get; protected set; }

        public virtual void FillFromBuffer(ReadOnlyMemory<byte> buf, int offset = 0)
        {
            // The check requires WireSizeInBytes bytes after offset. With a 10-byte buffer, offset
            // 4 and wire size 7, 10 - 4 = 6 is below 7, so it throws before the implementation
            // reads anything. A negative offset is not rejected here.
            if (buf.Length - offset < WireSizeInBytes)
            {
                throw new ArgumentOutOfRangeException(nameof(buf), $"Provided buf and offset are null or smaller than wire size, buf len: {buf.Length}, offset: {offset}, wire size: {WireSizeInBytes}");
            }
            FillFromBufferImpl(buf.Span, offset);
        }

        public virtual void FillFromBuffer(ReadOnlySpan<byte> buf, int offset = 0)
        {
            if (buf.Length - offset < WireSizeInBytes)
            {
                throw new ArgumentOutOfRangeException(nameof(buf), $"Provided buf and offset are null or smaller than wire size, buf len: {buf.Length}, offset: {offset}, wire size: {WireSizeInBytes}");
            }
            FillFromBufferImpl(buf, offset);
        }

        /// <summary>
        /// The returned count comes from FillToBufferImpl, and a negative value means the buffer
        /// contents must not be used.
        /// </summary>
        public virtual int FillToBuffer(Memory<byte> buf, int offset = 0)
        {
            if (buf.Length - offset < WireSizeInBytes)
            {
                throw new ArgumentOutOfRangeException(nameof(buf), $"Provided buf and offset are null or smaller than wire size, buf len: {buf.Length}, offset: {offset}, wire size: {WireSizeInBytes}");
            }
            return FillToBufferImpl(buf, offset);
        }
    }
}
