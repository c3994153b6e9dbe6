/*
 * Event arguments wrapping one received serialized message, assigned in the constructor and
 * read-only afterward.
 */
using System;

namespace PRINOZO.FCP.Programmers.RemoteProgramming
{
    public class MessageReceivedEventArgs : EventArgs
    {
        public ISerializedMessage Message { get; }

        public MessageReceivedEventArgs(ISerializedMessage message)
        {
            this.Message = message;
        }
    }
}
