/*
 * Event arguments for a system error, holding one message string that cannot change after
 * construction.
 */
using System;

namespace PRINOZO.FCP.Programmers.NoahLinkWired
{
    public class NoahLinkSystemErrorEventArgs : EventArgs
    {
        public NoahLinkSystemErrorEventArgs(string message)
        {
            this.Message = message;
        }

        public string Message { get; }
    }
}
