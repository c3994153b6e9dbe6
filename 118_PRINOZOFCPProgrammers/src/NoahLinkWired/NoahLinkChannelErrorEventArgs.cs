/*
 * Event arguments for a channel error that carry one read-only message string set at construction.
 */
using System;

namespace PRINOZO.FCP.Programmers.NoahLinkWired
{
    public class NoahLinkChannelErrorEventArgs : EventArgs
    {
        public NoahLinkChannelErrorEventArgs(string message)
        {
            this.Message = message;
        }

        public string Message { get; }
    }
}
