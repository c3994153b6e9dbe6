/*
 * Wraps one framed Bluegiga message: a parsed header plus a memory view over the 4 header bytes
 * and the DataLength payload bytes after them. Event parsers read the payload through Payload, and
 * FillToBuffer writes a message out into a caller's span. Equality compares the header and the
 * bytes, while the hash uses only the header.
 */
using System;
using System.Collections.Generic;

namespace PRINOZO.FCP.Programmers.BLE.Bluegiga.Protocol
{
    using PRINOZO.Common.Extensions.System;

    public readonly struct BluegigaMessage : IEquatable<BluegigaMessage>
    {
        public BluegigaMessage(in BluegigaHeader header, in Memory<byte> buffer)
        {
            // The buffer must hold the 4 header bytes plus DataLength payload bytes, and anything
            // beyond that is cut off. For example, a 10-byte buffer with DataLength 3 keeps 7
            // bytes.
            buffer.Length.ThrowIfLessThan(nameof(buffer), 4 + header.DataLength);
            Header = header;
            HeaderAndMessageBytes = buffer.Slice(0, 4 + header.DataLength);
        }

        public BluegigaMessage(in BluegigaHeader header, in ReadOnlyMemory<byte> buffer)
        {
            buffer.Length.ThrowIfLessThan(nameof(buffer), 4 + header.DataLength);
            Header = header;
            HeaderAndMessageBytes = buffer.Slice(0, 4 + header.DataLength);
        }

        /// <summary>
        /// A header-only message with data length 0, whose 4-byte buffer just meets the length
        /// check.
        /// </summary>
        public static readonly BluegigaMessage EmptyMessage = new BluegigaMessage(new BluegigaHeader(false, 0, CommandClassId.Invalid, 0), new Memory<byte>(new byte[4]));
        public BluegigaHeader Header { get; }
        public ReadOnlyMemory<byte> HeaderAndMessageBytes { get; }

        public ReadOnlySpan<byte> Payload => HeaderAndMessageBytes.Slice(4).Span;

        public override bool Equals(object obj) => obj is BluegigaMessage message && Equals(message);
        public bool Equals(BluegigaMessage other) => Header.Equals(other.Header) && HeaderAndMessageBytes.Span.SequenceCompareTo(other.HeaderAndMessageBytes.Span) == 0;

        public override int GetHashCode()
        {
            var hashCode = -1155460185;
            hashCode = hashCode * -1521134295 + Header.GetHashCode();
            return hashCode;
        }

        /// <summary>
        /// The destination needs room for 4 + Payload.Length bytes. The header is re-encoded from
        /// Header rather than copied from the stored bytes.
        /// </summary>
        public void FillToBuffer(Span<byte> buffer)
        {
            Header.WriteToBuffer(buffer);
            Payload.CopyTo(buffer.Slice(4));
        }

        public (CommandClassId commandClass, byte commandCode) GetCommandClassAndCode() => (Header.CommandClass, Header.CommandCode);


        public static bool operator ==(BluegigaMessage left, BluegigaMessage right) => left.Equals(right);
        public static bool operator !=(BluegigaMessage left, BluegigaMessage right) => !(left == right);
    }
}
