/*
 * Completion event data carrying a packet header alongside the error and cancelled flags of
 * AsyncCompletedEventArgs; userState is always null.
 */
using System;
using System.ComponentModel;

namespace PRINOZO.FCP.Protocols.Piccolo
{
    public class RequestProcessingCompletedEventArgs : AsyncCompletedEventArgs
    {
        private readonly PacketHeader _header;

        public RequestProcessingCompletedEventArgs(Exception error, bool canceled, PacketHeader header) : base(error, canceled, null)
        {
            _header = header;
        }

        public PacketHeader Header
        {
            get
            {
                // Throws if the operation failed or was cancelled, before the header can be read.
                RaiseExceptionIfNecessary();
                return _header;
            }
        }
    }
}
