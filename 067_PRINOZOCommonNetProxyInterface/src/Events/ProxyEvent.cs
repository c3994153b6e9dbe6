/*
 * Builds an outgoing event message. The event id goes first as two bytes in the machine's byte
 * order, then payload bytes in the order they are added, and the whole buffer is written to a
 * stream in one call.
 */
using System;
using System.Collections.Generic;
using System.IO;

namespace PRINOZO.Common.NetProxyInterface.Events
{
    internal class ProxyEvent
    {
        public ProxyEventId EventId { get; }
        private readonly List<byte> _commandBytes = new List<byte>();

        public ProxyEvent(ProxyEventId eventId)
        {
            EventId = eventId;

            // The id is written in the constructor, so every payload added later follows these two
            // bytes.
            _commandBytes.AddRange(BitConverter.GetBytes((ushort)eventId));
        }

        public void AddRange(byte[] bytes)
        {
            _commandBytes.AddRange(bytes);
        }

        public void Add(byte b)
        {
            _commandBytes.Add(b);
        }

        /// <summary>
        /// Sends the command over the provided stream
        /// </summary>
        /// <param name="stream">the stream to send on</param>
        public void Send(Stream stream)
        {
            // The buffer is not cleared, so a second Send writes the same bytes again.
            stream.Write(_commandBytes.ToArray(), 0, _commandBytes.Count);
        }
    }
}
