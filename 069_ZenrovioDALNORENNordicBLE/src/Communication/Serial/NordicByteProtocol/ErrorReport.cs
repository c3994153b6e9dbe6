/*
 * Decodes a device error report received over the UART into its error code, flag, reserved byte
 * and optional feedback bytes; serializing throws. The base class's FillFromBuffer checks the
 * buffer against WireSizeInBytes, then calls FillFromBufferImpl, which walks a slice forward field
 * by field.
 */
using System;
using System.Collections.Generic;

namespace Zenrovio.DALNOREN.NordicBLE.Communication.Serial.NordicByteProtocol
{

    /// <summary>
    /// Read only 
    /// </summary>
    public class ErrorReport : AbstractWireTranslator, IErrorReport
    {
        private byte[] _feedback;

        public ushort error_code { get; set; }
        public ha_error_flags error_flag { get; set; }
        public byte reserved { get; protected set; }
        public ushort feedback_len { get; set; }
        public IReadOnlyList<byte> feedback { get => _feedback; }

        /// <summary>
        /// Size follows the current error_flag and feedback_len: err_code_only counts code, flag
        /// and reserved byte, and any other flag adds the two-byte length plus feedback_len.
        /// </summary>
        public override int WireSizeInBytes
        {
            get
            {
                if (error_flag == ha_error_flags.err_code_only)
                {
                    return 2 +
                        sizeof(ha_error_flags) +
                        sizeof(byte);
                }
                return 2 +
                        sizeof(ha_error_flags) +
                        sizeof(byte) +
                        sizeof(ushort) +
                        feedback_len;
            }
        }

        protected override void FillFromBufferImpl(ReadOnlySpan<byte> buf, int offset = 0)
        {
            ReadOnlySpan<byte> localBuf = buf.Slice(offset);
            // BitConverter reads the two bytes in the machine's byte order.
            error_code = BitConverter.ToUInt16(localBuf.Slice(0, 2).ToArray(), 0);

            localBuf = localBuf.Slice(2);
            error_flag = (ha_error_flags)localBuf[0];
            reserved = localBuf[1];

            // Only these two flags carry a length and feedback; otherwise feedback_len and
            // feedback keep their previous values.
            if (error_flag == ha_error_flags.err_struct_feedback || error_flag == ha_error_flags.err_text_feedback)
            {
                localBuf = localBuf.Slice(2);
                feedback_len = BitConverter.ToUInt16(localBuf.Slice(0, 2).ToArray(), 0);
                if (feedback_len > 0)
                {
                    // Copies every byte after the length field, not just feedback_len bytes.
                    _feedback = localBuf.Slice(2).ToArray();
                }
            }
        }

        protected override int FillToBufferImpl(Memory<byte> buf, int offset = 0)
        {
            throw new NotImplementedException("Don't need to serialize ErrorReport");
        }
    }

}
