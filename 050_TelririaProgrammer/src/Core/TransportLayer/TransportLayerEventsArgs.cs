/*
 * Event payloads raised by transport layers: received bytes, and the peer identifier on
 * connection.
 */
using System;
using System.Text.Json;

namespace Telriria.Programmer.Core.TransportLayer
{
    internal class TLDataEvent : EventArgs
    {
        public byte[] Data;
    }

    internal class TLPeerConnectionEvent : EventArgs
    {
        public string? PeerId;
    }
}
